/*
 * Relays the SingletonPropertyChanged event of IVulcanNotifyPropertyChanged sources to listeners through the WPF weak event pattern, so subscribing does not keep
 * a listener alive. The base class calls StartListening on a source's first listener and
 * StopListening after its last; each raised event is delivered to the listeners still alive.
 */
using System;
using System.Windows;
using Ixvatro.Utility.ComponentModel;

namespace Ixvatro.Utility.EventManager
{
    /// <summary>
    /// Weak event manager for the SingletonPropertyChanged event.
    /// </summary>
    public class SingletonPropertyChangedEventManager : WeakEventManager
    {
        /// <summary>
        /// Registers a listener for the event of source.
        /// </summary>
        public static void AddListener(IVulcanNotifyPropertyChanged source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        /// <summary>
        /// Removes a listener registered for source.
        /// </summary>
        public static void RemoveListener(IVulcanNotifyPropertyChanged source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        private static SingletonPropertyChangedEventManager CurrentManager
        {
            get
            {
                Type type = typeof(SingletonPropertyChangedEventManager);
                var manager = (SingletonPropertyChangedEventManager)GetCurrentManager(type);
                if (manager == null)
                {
                    manager = new SingletonPropertyChangedEventManager();
                    SetCurrentManager(type, manager);
                }

                return manager;
            }
        }

        private void OnHandler(object sender, VulcanPropertyChangedEventArgs args)
        {
            DeliverEvent(sender, args);
        }

        /// <summary>
        /// Subscribes to the event of source.
        /// </summary>
        protected override void StartListening(object source)
        {
            ((IVulcanNotifyPropertyChanged)source).SingletonPropertyChanged += OnHandler;
        }

        /// <summary>
        /// Unsubscribes from the event of source.
        /// </summary>
        protected override void StopListening(object source)
        {
            ((IVulcanNotifyPropertyChanged)source).SingletonPropertyChanged -= OnHandler;
        }
    }
}
