/*
 * Relays the FromTemplateChanged event of IFlowFileChanged sources to listeners through the WPF
 * weak event pattern, in the same way as ParsePendingChangedEventManager.
 */
#region Using Directives

using System;
using System.Windows;
using Ixvatro.Flow.FlowFramework.Model;

#endregion

namespace Ixvatro.Flow.FlowFramework.EventManager
{
    public class FromTemplateChangedEventManager : WeakEventManager
    {
        public static void AddListener(IFlowFileChanged source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(IFlowFileChanged source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        private static FromTemplateChangedEventManager CurrentManager
        {
            get
            {
                Type type = typeof(FromTemplateChangedEventManager);
                var manager = (FromTemplateChangedEventManager)GetCurrentManager(type);

                // The first request creates and registers the manager, so later calls reuse that
                // same instance.
                if (manager == null)
                {
                    manager = new FromTemplateChangedEventManager();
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
            ((IFlowFileChanged)source).FromTemplateChanged += OnHandler;
        }

        protected override void StopListening(object source)
        {
            ((IFlowFileChanged)source).FromTemplateChanged -= OnHandler;
        }
    }
}
