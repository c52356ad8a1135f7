/*
 * Relays the ParsePendingChanged event of IFlowFileChanged sources to listeners through the WPF
 * weak event pattern, so subscribing does not keep a listener alive. AddListener and
 * RemoveListener go through one shared manager; the base class calls StartListening on a source's
 * first listener and StopListening after its last, and OnHandler passes each raised event to
 * DeliverEvent for the listeners still alive.
 */
#region Using Directives

using System;
using System.Windows;
using Ixvatro.Flow.FlowFramework.Model;

#endregion

namespace Ixvatro.Flow.FlowFramework.EventManager
{
    public class ParsePendingChangedEventManager : WeakEventManager
    {
        public static void AddListener(IFlowFileChanged source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(IFlowFileChanged source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        private static ParsePendingChangedEventManager CurrentManager
        {
            get
            {
                Type type = typeof(ParsePendingChangedEventManager);
                var manager = (ParsePendingChangedEventManager)GetCurrentManager(type);

                // The first request creates and registers the manager, so later calls reuse that
                // same instance.
                if (manager == null)
                {
                    manager = new ParsePendingChangedEventManager();
                    SetCurrentManager(type, manager);
                }

                return manager;
            }
        }

        private void OnHandler(object sender, EventArgs args)
        {
            DeliverEvent(sender, args);
        }

        protected override void StartListening(object source)
        {
            ((IFlowFileChanged)source).ParsePendingChanged += OnHandler;
        }

        protected override void StopListening(object source)
        {
            ((IFlowFileChanged)source).ParsePendingChanged -= OnHandler;
        }
    }
}
