/*
 * Listener for the WPF weak event pattern that calls a typed handler. The event manager holds the
 * listener weakly; the subscriber keeps it alive (for example in a list) and finds it again by
 * Source and Handler to remove it.
 */
using System;
using System.Windows;

namespace Ixvatro.Utility.EventListener
{
    /// <summary>
    /// Passes events delivered by a weak event manager to a typed handler.
    /// </summary>
    /// <typeparam name="TSource">Type of the event source</typeparam>
    /// <typeparam name="TEventArgs">Type of the event arguments</typeparam>
    public class WeakEventListener<TSource, TEventArgs> : IWeakEventListener where TEventArgs : EventArgs
    {
        /// <summary>
        /// Creates a listener for the given source that calls the given handler.
        /// </summary>
        public WeakEventListener(TSource source, EventHandler<TEventArgs> handler)
        {
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }

            Source = source;
            Handler = handler;
        }

        /// <summary>
        /// The source the listener was registered for.
        /// </summary>
        public TSource Source { get; private set; }

        /// <summary>
        /// The handler called for each delivered event.
        /// </summary>
        public EventHandler<TEventArgs> Handler { get; private set; }

        /// <summary>
        /// Calls the handler; events of another argument type are not handled.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            var args = e as TEventArgs;
            if (args == null)
            {
                return false;
            }

            Handler(sender, args);
            return true;
        }
    }
}
