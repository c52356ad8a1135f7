/*
 * Listener for the WPF weak event pattern that calls a CollectionChanged handler; used with
 * CollectionChangedEventManager.
 */
using System;
using System.Collections.Specialized;
using System.Windows;

namespace Ixvatro.Utility.EventListener
{
    /// <summary>
    /// Passes CollectionChanged events delivered by a weak event manager to a handler.
    /// </summary>
    public class CollectionChangedEventListener : IWeakEventListener
    {
        /// <summary>
        /// Creates a listener for the given source that calls the given handler.
        /// </summary>
        public CollectionChangedEventListener(INotifyCollectionChanged source, NotifyCollectionChangedEventHandler handler)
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
        public INotifyCollectionChanged Source { get; private set; }

        /// <summary>
        /// The handler called for each delivered event.
        /// </summary>
        public NotifyCollectionChangedEventHandler Handler { get; private set; }

        /// <summary>
        /// Calls the handler with the collection change.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            Handler(sender, (NotifyCollectionChangedEventArgs)e);
            return true;
        }
    }
}
