/*
 * Listener for the WPF weak event pattern that calls a PropertyChanged handler; used with
 * PropertyChangedEventManager.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Ixvatro.Utility.EventListener
{
    /// <summary>
    /// Passes PropertyChanged events delivered by a weak event manager to a handler.
    /// </summary>
    public class PropertyChangedEventListener : IWeakEventListener
    {
        /// <summary>
        /// Creates a listener for the given source that calls the given handler.
        /// </summary>
        public PropertyChangedEventListener(INotifyPropertyChanged source, PropertyChangedEventHandler handler)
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
        public INotifyPropertyChanged Source { get; private set; }

        /// <summary>
        /// The handler called for each delivered event.
        /// </summary>
        public PropertyChangedEventHandler Handler { get; private set; }

        /// <summary>
        /// Calls the handler with the property change.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            Handler(sender, (PropertyChangedEventArgs)e);
            return true;
        }
    }
}
