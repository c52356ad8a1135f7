/*
 * Relays the NameChanged event of referenceable items to listeners through the WPF weak event
 * pattern, in the same way as ParsePendingChangedEventManager.
 */
#region Using Directives

using System;
using System.Windows;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.ComponentModel;

#endregion

namespace Ixvatro.Flow.FlowFramework.EventManager
{
    public class NameChangedEventManager : WeakEventManager
    {
        public static void AddListener(IReferenceableItem source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(IReferenceableItem source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        private static NameChangedEventManager CurrentManager
        {
            get
            {
                Type type = typeof(NameChangedEventManager);
                var manager = (NameChangedEventManager)GetCurrentManager(type);

                // The first request creates and registers the manager, so later calls reuse that
                // same instance.
                if (manager == null)
                {
                    manager = new NameChangedEventManager();
                    SetCurrentManager(type, manager);
                }

                return manager;
            }
        }

        private void OnHandler(object sender, VulcanPropertyChangedEventArgs args)
        {
            DeliverEvent(sender, args);
        }

        protected override void StartListening(object source)
        {
            ((IReferenceableItem)source).NameChanged += OnHandler;
        }

        protected override void StopListening(object source)
        {
            ((IReferenceableItem)source).NameChanged -= OnHandler;
        }
    }
}
