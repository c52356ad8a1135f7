/*
 * Relays the ItemDeleting event of INotifyItemDeleting sources to listeners through the WPF weak event pattern, so subscribing does not keep
 * a listener alive. The base class calls StartListening on a source's first listener and
 * StopListening after its last; each raised event is delivered to the listeners still alive.
 */
using System;
using System.Windows;
using Ixvatro.Utility.ComponentModel;

namespace Ixvatro.Utility.EventManager
{
    /// <summary>
    /// Weak event manager for the ItemDeleting event.
    /// </summary>
    public class ItemDeletingEventManager : WeakEventManager
    {
        /// <summary>
        /// Registers a listener for the event of source.
        /// </summary>
        public static void AddListener(INotifyItemDeleting source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        /// <summary>
        /// Removes a listener registered for source.
        /// </summary>
        public static void RemoveListener(INotifyItemDeleting source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        private static ItemDeletingEventManager CurrentManager
        {
            get
            {
                Type type = typeof(ItemDeletingEventManager);
                var manager = (ItemDeletingEventManager)GetCurrentManager(type);
                if (manager == null)
                {
                    manager = new ItemDeletingEventManager();
                    SetCurrentManager(type, manager);
                }

                return manager;
            }
        }

        private void OnHandler(object sender, DeletingEventArgs args)
        {
            DeliverEvent(sender, args);
        }

        /// <summary>
        /// Subscribes to the event of source.
        /// </summary>
        protected override void StartListening(object source)
        {
            ((INotifyItemDeleting)source).ItemDeleting += OnHandler;
        }

        /// <summary>
        /// Unsubscribes from the event of source.
        /// </summary>
        protected override void StopListening(object source)
        {
            ((INotifyItemDeleting)source).ItemDeleting -= OnHandler;
        }
    }
}
