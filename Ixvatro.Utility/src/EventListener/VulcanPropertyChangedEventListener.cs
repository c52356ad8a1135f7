/*
 * Listener for the WPF weak event pattern that calls a SingletonPropertyChanged handler; used with
 * SingletonPropertyChangedEventManager.
 */
using System;
using System.Windows;
using Ixvatro.Utility.ComponentModel;

namespace Ixvatro.Utility.EventListener
{
    /// <summary>
    /// Passes single-valued property changes delivered by a weak event manager to a handler.
    /// </summary>
    public class VulcanPropertyChangedEventListener : IWeakEventListener
    {
        /// <summary>
        /// Creates a listener for the given source that calls the given handler.
        /// </summary>
        public VulcanPropertyChangedEventListener(IVulcanNotifyPropertyChanged source, EventHandler<VulcanPropertyChangedEventArgs> handler)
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
        public IVulcanNotifyPropertyChanged Source { get; private set; }

        /// <summary>
        /// The handler called for each delivered event.
        /// </summary>
        public EventHandler<VulcanPropertyChangedEventArgs> Handler { get; private set; }

        /// <summary>
        /// Calls the handler with the property change.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            Handler(sender, (VulcanPropertyChangedEventArgs)e);
            return true;
        }
    }
}
