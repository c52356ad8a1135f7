/*
 * Wraps an execute delegate and a can-execute predicate that take a parameter of type T as a WPF
 * command whose availability the capabilities manager can switch. The can-execute predicate may
 * store the reason for a refusal in WhyNot, which callers show to the user. A command built with a
 * third, disable-enable delegate registers itself with the CapabilitiesManager, which calls
 * DisableEnable with the result of CanExecute on every hooked Excel event, so that the delegate can
 * enable or disable the control behind the command.
 */
namespace Ixvatro.Vivid
{
    using System;
    using System.Windows.Input;
    using Ixvatro.Vivid.Security;

    /// <summary>
    /// A command gated by permissions: it runs its execute delegate, answers CanExecute through its
    /// predicate, and keeps the reason of the last refusal in <see cref="WhyNot"/>.
    /// </summary>
    /// <typeparam name="T">The type of the command parameter.</typeparam>
    public class PermissionedCommand<T> : IPermissionedCommand
    {
        private readonly Action<T> _executeMethod;

        /// <summary>
        /// When it is null the command can always run.
        /// </summary>
        private readonly Func<T, bool> _canExecuteMethod;

        /// <summary>
        /// When it is null, DisableEnable does nothing.
        /// </summary>
        private readonly Action<bool> _disableEnableMethod;

        /// <summary>
        /// Initializes a new instance of the <see cref="PermissionedCommand&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="executeMethod">The execute method.</param>
        /// <param name="canExecuteMethod">The can execute method.</param>
        public PermissionedCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
            : this(executeMethod, canExecuteMethod, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PermissionedCommand&lt;T&gt;"/> class. A
        /// command given a disable-enable method is registered with the CapabilitiesManager.
        /// </summary>
        /// <param name="executeMethod">The execute method.</param>
        /// <param name="canExecuteMethod">The can execute method.</param>
        /// <param name="disableEnableMethod">Enables (true) or disables (false) the command's control.</param>
        public PermissionedCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod, Action<bool> disableEnableMethod)
        {
            if (executeMethod == null)
            {
                throw new ArgumentNullException("executeMethod");
            }

            _executeMethod = executeMethod;
            _canExecuteMethod = canExecuteMethod;
            _disableEnableMethod = disableEnableMethod;

            if (disableEnableMethod != null)
            {
                CapabilitiesManager.Register(this);
            }
        }

        /// <summary>
        /// Gets or sets the reason why the command may not run, as set by its can-execute method.
        /// </summary>
        public string WhyNot { get; set; }

        /// <summary>
        /// Occurs when WPF requeries whether commands can execute.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Determines whether the command can execute in its current state.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        /// <returns><c>true</c> if the command can execute, otherwise <c>false</c>.</returns>
        public bool CanExecute(T parameter)
        {
            return _canExecuteMethod == null || _canExecuteMethod(parameter);
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        public void Execute(T parameter)
        {
            _executeMethod(parameter);
        }

        /// <summary>
        /// Enables or disables the control behind the command through its disable-enable method.
        /// </summary>
        /// <param name="toggle"><c>true</c> to enable, <c>false</c> to disable.</param>
        public void DisableEnable(bool toggle)
        {
            if (_disableEnableMethod != null)
            {
                _disableEnableMethod(toggle);
            }
        }

        bool ICommand.CanExecute(object parameter)
        {
            // A null parameter stands for default(T), so value-type commands such as the bool?
            // toggles can be asked with null too.
            return CanExecute(parameter == null ? default(T) : (T)parameter);
        }

        void ICommand.Execute(object parameter)
        {
            Execute(parameter == null ? default(T) : (T)parameter);
        }
    }
}
