/*
 * Wraps parameterless delegates as an ICommand so a control can run an action and ask whether it
 * may run. Both CanExecute and Execute ignore the command parameter. Callers raise
 * OnCanExecuteChanged whenever the condition changes, so bound controls query CanExecute again.
 */
using System;
using System.Windows.Input;

namespace ObveNor.Silverlight.Controls.Commanding
{
    public class CommandBinding : ICommand
    {
        readonly Action _executionDelegate;
        readonly CanExecuteDelegate _canExecuteDelegate;

        public CommandBinding(Action executeCommand)
        {
            _executionDelegate = executeCommand;
            // Without a condition, the command always reports that it can run.
            _canExecuteDelegate = () => true;
        }

        public CommandBinding(Action executeCommand, CanExecuteDelegate canExecuteDelegate)
        {
            _executionDelegate = executeCommand;
            _canExecuteDelegate = canExecuteDelegate;
        }

        public void OnCanExecuteChanged()
        {
            // The event is null when nothing has subscribed, and invoking it then would throw.
            if (CanExecuteChanged != null)
                CanExecuteChanged(this, new EventArgs());
        }

        public bool CanExecute(object parameter)
        {
            return _canExecuteDelegate();
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            _executionDelegate();
        }
    }
}
