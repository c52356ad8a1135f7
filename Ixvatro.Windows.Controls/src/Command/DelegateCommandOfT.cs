/*
 * Wraps an execute delegate, and an optional predicate, that take a parameter of type T as a WPF
 * ICommand. The typed CanExecute and Execute call the delegates directly, while the explicit
 * ICommand members convert the object parameter first. Each CanExecuteChanged handler is kept both
 * in a weak handler list, which RaiseCanExecuteChanged fires, and on
 * CommandManager.RequerySuggested. Handlers therefore run on explicit requests and on WPF's own
 * requery. IsActive is a separate flag with its own change event.
 */
namespace Ixvatro.Windows.Controls.Command
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;

    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _executeMethod;

        /// <summary>
        /// Optional. When it is null the command can always run.
        /// </summary>
        private readonly Func<T, bool> _canExecuteMethod;

        /// <summary>
        /// Starts null and is passed by reference to WeakEventHandlerManager on each subscription.
        /// </summary>
        private List<WeakReference> _canExecuteChangedHandlers;

        /// <summary>
        /// Initializes a new instance of the <see cref="DelegateCommand&lt;T&gt;" /> class.
        /// </summary>
        /// <param name="executeMethod">The execute method.</param>
        public DelegateCommand(Action<T> executeMethod)
            : this(executeMethod, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DelegateCommand&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="executeMethod">The execute method.</param>
        /// <param name="canExecuteMethod">The can execute method.</param>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            if (executeMethod == null)
            {
                throw new ArgumentNullException("executeMethod");
            }

            _executeMethod = executeMethod;
            _canExecuteMethod = canExecuteMethod;
        }

        /// <summary>
        /// Determines that the command can execute in its current state.
        /// </summary>
        /// <param name="parameter">An <see cref="T:System.Object"/> that is a parameter of type <typeparamref name="T"/> used by the command.</param>
        /// <returns>Returns <c>true</c> if the command can execute, otherwise <c>false</c>.</returns>
        public bool CanExecute(T parameter)
        {
            return _canExecuteMethod == null || _canExecuteMethod(parameter);
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <param name="parameter">An <see cref="T:System.Object"/> that is a parameter of type <typeparamref name="T"/> used by the command.</param>
        public void Execute(T parameter)
        {
            if (_executeMethod != null)
            {
                _executeMethod(parameter);
            }
        }

        bool ICommand.CanExecute(object parameter)
        {
            // if T is of value type and the parameter is not
            // set yet, then return false if CanExecute delegate
            // exists, else return true
            if (parameter == null &&
                typeof(T).IsValueType)
            {
                return (_canExecuteMethod == null);
            }
            else
            {
                // The type test rejects any parameter that is not a T. For a reference type T,
                // a null parameter is passed on to CanExecute as a null T.
                return (parameter == null || parameter is T) && CanExecute((T)parameter);
            }
        }

        /// <summary>
        /// Occurs when changes occur that affect whether or not the command should execute.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                // Each handler is registered twice: in the local list used by OnCanExecuteChanged,
                // and with CommandManager, which raises it whenever WPF requeries commands.
                WeakEventHandlerManager.AddWeakReferenceHandler(ref _canExecuteChangedHandlers, value, 2);
                CommandManager.RequerySuggested += value;
            }

            remove
            {
                CommandManager.RequerySuggested -= value;
                WeakEventHandlerManager.RemoveWeakReferenceHandler(_canExecuteChangedHandlers, value);
            }
        }

        void ICommand.Execute(object parameter)
        {
            // The cast requires a T. A parameter of another type, or null when T is a value type,
            // makes the cast throw.
            Execute((T)parameter);
        }

        /// <summary>
        /// Raises the can execute changed.
        /// </summary>
        protected virtual void OnCanExecuteChanged()
        {
            // Handlers are reached here only through the local list. The RequerySuggested
            // subscription is not raised by this call.
            WeakEventHandlerManager.CallWeakReferenceHandlers(this, _canExecuteChangedHandlers);
        }

        /// <summary>
        /// Raises <see cref="CanExecuteChanged"/> so every command invoker
        /// can requery <see cref="CanExecute"/>.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            OnCanExecuteChanged();
        }

        private bool _isActive;
        public event EventHandler IsActiveChanged;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is active.
        /// </summary>
        /// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
        public bool IsActive
        {
            get
            {
                return _isActive;
            }

            set
            {
                // The event is raised only on an actual change, so setting the same value twice
                // fires nothing.
                if (_isActive != value)
                {
                    _isActive = value;
                    this.OnIsActiveChanged();
                }
            }
        }

        /// <summary>
        /// Raises the IsActiveChanged event.
        /// </summary>
        protected virtual void OnIsActiveChanged()
        {
            // The delegate is copied to a local first, so a handler that unsubscribes concurrently
            // cannot null the field between the check and the call.
            EventHandler handler = this.IsActiveChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
