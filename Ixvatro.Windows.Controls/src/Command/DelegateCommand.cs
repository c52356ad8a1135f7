/*
 * Wraps a parameterless action and an optional predicate as a WPF ICommand, ignoring the command
 * parameter in both CanExecute and Execute. Listeners of CanExecuteChanged are kept as weak
 * references through WeakEventHandlerManager. They are notified only when RaiseCanExecuteChanged
 * is called, so callers must raise it whenever the predicate's answer may have changed. IsActive
 * is a separate flag with its own change event and has no effect on whether the command can
 * execute.
 */
namespace Ixvatro.Windows.Controls.Command
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;

    /// <summary>
    /// Command that relays its functionality to other objects by invoking delegates for the execute and 
    /// query status methods.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        #region Member Variables
        private readonly System.Action _executeMethod;
        private readonly Func<bool> _canExecuteMethod;
        /// <summary>
        /// Listeners are stored as weak references, so subscribing does not by itself keep a
        /// listener alive.
        /// </summary>
        private List<WeakReference> _canExecuteChangedHandlers;
        private bool _isActive;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the DelegateCommand class.
        /// </summary>
        /// <param name="executeMethod">The Action used to execute the command.</param>
        /// <exception cref="ArgumentNullException">If executeMethod is null</exception>
        public DelegateCommand(System.Action executeMethod) : this(executeMethod, null) { }

        /// <summary>
        /// Initializes a new instance of the DelegateCommand class.
        /// </summary>
        /// <param name="executeMethod">The Action used to execute the command.</param>
        /// <param name="canExecuteMethod">The Func used to check whether the command can execute.</param>
        /// <exception cref="ArgumentNullException">If executeMethod is null</exception>
        public DelegateCommand(System.Action executeMethod, Func<bool> canExecuteMethod)
        {

            // Only the action is required; a null predicate is allowed and means the command can
            // always execute.
            if (executeMethod == null)
            {
                throw new ArgumentNullException("executeMethod");
            }

            _executeMethod = executeMethod;
            _canExecuteMethod = canExecuteMethod;
        }
        #endregion

        #region Methods
        /// <summary> 
        /// Determines if the Command can be executed.
        /// </summary>
        /// <returns>Returns true if the command can be executed.</returns>
        public bool CanExecute()
        {
            // With no predicate the result is always true; otherwise the predicate is called on
            // every query.
            return (_canExecuteMethod == null || _canExecuteMethod());
        }

        /// <summary>
        /// Runs the internal _executeMethod.
        /// </summary>
        public void Execute()
        {
            if (_executeMethod != null)
            {
                _executeMethod();
            }
        }

        /// <summary> 
        /// Determines if the Command can be executed. 
        /// </summary> 
        /// <param name="parameter"> 
        /// The parameter to use when determining if the Command can be 
        /// executed.
        /// </param>
        /// <returns>Returns true if the command can be executed.</returns>
        bool ICommand.CanExecute(object parameter)
        {
            // The command parameter is ignored; the answer comes only from the predicate.
            return CanExecute();
        }
        #endregion

        #region Events
        /// <summary>
        /// Handler that is called by the CanExecuteChanged event. Uses delegate so works with weak events.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                WeakEventHandlerManager.AddWeakReferenceHandler(ref _canExecuteChangedHandlers, value, 2);
            }
            remove
            {
                // Removes the matching entry from the weak list that the add accessor builds.
                WeakEventHandlerManager.RemoveWeakReferenceHandler(_canExecuteChangedHandlers, value);
            }
        }

        /// <summary>
        /// Triggers the internal executeMethod
        /// </summary>
        /// <param name="parameter">The parameter to use when determining if the Command can be executed.</param>
        void ICommand.Execute(object parameter)
        {
            // The parameter is dropped, and the action runs without consulting CanExecute, so
            // callers invoking it directly must check CanExecute themselves.
            Execute();
        }

        /// <summary>
        /// Forced call of all can execute events. Used to notify of command state change externally.
        /// </summary>
        protected virtual void OnCanExecuteChanged()
        {
            // Calls the handlers in the weak list, passing this command as the sender.
            WeakEventHandlerManager.CallWeakReferenceHandlers(this, _canExecuteChangedHandlers);
        }

        /// <summary>
        /// Raises the can execute changed event
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            // Public entry point so code outside the class can trigger re-evaluation; derived
            // classes can change what happens by overriding OnCanExecuteChanged.
            OnCanExecuteChanged();
        }

        /// <summary>
        /// Occurs when the IsActive object state (not this instance) has changed.
        /// </summary>
        public event EventHandler IsActiveChanged;

        /// <summary>
        /// Gets or sets a value indicating whether key gestures for this active object (and not this instance) are active.
        /// </summary>
        /// <value>
        /// <c>true</c> if key gestures are active; otherwise, <c>false</c>.
        /// </value>
        public bool IsActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                // Assigning the current value raises nothing; only an actual change raises
                // IsActiveChanged.
                if (_isActive != value)
                {
                    _isActive = value;
                    OnIsActiveChanged();
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="IsActiveChanged"/> event.
        /// </summary>
        protected virtual void OnIsActiveChanged()
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a call on null.
            EventHandler handler = this.IsActiveChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
