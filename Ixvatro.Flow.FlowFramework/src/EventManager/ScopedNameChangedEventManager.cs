/*
 * Relays the ScopedNameChanged event of referenceable items to listeners through the WPF weak
 * event pattern, in the same way as ParsePendingChangedEventManager.
 */
#region Using Directives

using System;
using System.Windows;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.ComponentModel;

#endregion

namespace Ixvatro.Flow.FlowFramework.EventManager
{
    public class ScopedNameChangedEventManager : WeakEventManager
    {
        public static void AddListener(IReferenceableItem source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(IReferenceableItem source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        private static ScopedNameChangedEventManager CurrentManager
        {
            get
            {
                Type type = typeof(ScopedNameChangedEventManager);
                var manager = (ScopedNameChangedEventManager)GetCurrentManager(type);

                // The first request creates and registers the manager, so later calls reuse that
                // same instance.
                if (manager == null)
                {
                    manager = new ScopedNameChangedEventManager();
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
            ((IReferenceableItem)source).ScopedNameChanged += OnHandler;
        }

        protected override void StopListening(object source)
        {
            ((IReferenceableItem)source).ScopedNameChanged -= OnHandler;
        }
    }
}
