/*
 * Keeps event handlers as weak references for commands' CanExecuteChanged. Subscribing does not
 * keep a listener alive: the subscriber must hold its handler. Calling the handlers drops the ones
 * that were collected.
 */
namespace Ixvatro.Windows.Controls.Command
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Handles management and dispatching of EventHandlers in a weak way.
    /// </summary>
    public static class WeakEventHandlerManager
    {
        /// <summary>
        /// Calls every live handler with the sender and empty arguments, then removes the dead ones.
        /// </summary>
        public static void CallWeakReferenceHandlers(object sender, List<WeakReference> handlers)
        {
            if (handlers == null)
            {
                return;
            }

            // A copy is called, so a handler may subscribe or unsubscribe while it runs.
            var live = new List<EventHandler>();
            for (int i = handlers.Count - 1; i >= 0; i--)
            {
                var handler = handlers[i].Target as EventHandler;
                if (handler == null)
                {
                    handlers.RemoveAt(i);
                }
                else
                {
                    live.Insert(0, handler);
                }
            }

            foreach (EventHandler handler in live)
            {
                handler(sender, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Adds a weak reference to the handler, creating the list with the given capacity on first use.
        /// </summary>
        public static void AddWeakReferenceHandler(ref List<WeakReference> handlers, EventHandler handler, int defaultListSize)
        {
            if (handlers == null)
            {
                handlers = defaultListSize > 0 ? new List<WeakReference>(defaultListSize) : new List<WeakReference>();
            }

            handlers.Add(new WeakReference(handler));
        }

        /// <summary>
        /// Removes the first reference to an equal handler, and any dead references found before it.
        /// </summary>
        public static void RemoveWeakReferenceHandler(List<WeakReference> handlers, EventHandler handler)
        {
            if (handlers == null)
            {
                return;
            }

            for (int i = 0; i < handlers.Count; i++)
            {
                var existing = handlers[i].Target as EventHandler;
                if (existing == null || existing == handler)
                {
                    handlers.RemoveAt(i--);
                    if (existing != null)
                    {
                        break;
                    }
                }
            }
        }
    }
}
