/*
 * Relays the ScopeBoundaryChanged event of framework items to listeners through the WPF weak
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
    public class ScopeBoundaryChangedEventManager : WeakEventManager
    {
        public static void AddListener(IFrameworkItem source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(IFrameworkItem source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        private static ScopeBoundaryChangedEventManager CurrentManager
        {
            get
            {
                Type type = typeof(ScopeBoundaryChangedEventManager);
                var manager = (ScopeBoundaryChangedEventManager)GetCurrentManager(type);

                // The first request creates and registers the manager, so later calls reuse that
                // same instance.
                if (manager == null)
                {
                    manager = new ScopeBoundaryChangedEventManager();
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
            ((IFrameworkItem)source).ScopeBoundaryChanged += OnHandler;
        }

        protected override void StopListening(object source)
        {
            ((IFrameworkItem)source).ScopeBoundaryChanged -= OnHandler;
        }
    }
}
