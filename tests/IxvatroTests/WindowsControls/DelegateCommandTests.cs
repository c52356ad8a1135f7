/*
 * DelegateCommand: its predicate decides CanExecute, Execute runs the action, and CanExecuteChanged
 * handlers are called on RaiseCanExecuteChanged until they are removed. A typed command bound with
 * no parameter is asked with null rather than refused.
 */
using System;
using System.Windows.Input;
using Ixvatro.Windows.Controls.Command;
using Xunit;

namespace IxvatroTests.WindowsControls
{
    public class DelegateCommandTests
    {
        [Fact]
        public void RaisesCanExecuteChangedToSubscribedHandlersOnly()
        {
            bool enabled = false;
            int executed = 0;
            var command = new DelegateCommand(() => executed++, () => enabled);
            object sender = null;
            int raised = 0;
            EventHandler handler = (s, e) => { sender = s; raised++; };

            command.CanExecuteChanged += handler;
            Assert.False(((ICommand)command).CanExecute(null));
            enabled = true;
            command.RaiseCanExecuteChanged();
            Assert.Equal(1, raised);
            Assert.Same(command, sender);
            Assert.True(command.CanExecute());
            ((ICommand)command).Execute(null);
            Assert.Equal(1, executed);

            command.CanExecuteChanged -= handler;
            command.RaiseCanExecuteChanged();
            Assert.Equal(1, raised);
        }

        [Fact]
        public void TypedCommandWithoutParameterAsksItsPredicate()
        {
            Assert.True(((ICommand)new DelegateCommand<string>(s => { })).CanExecute(null));
            Assert.True(((ICommand)new DelegateCommand<string>(s => { }, s => s == null)).CanExecute(null));
        }
    }
}
