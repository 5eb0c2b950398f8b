using System;
using System.Windows.Input;

namespace ObveNor.Silverlight.Controls.Commanding
{
    /// <summary>
    /// This class is our c implementation for a command and allows for specifying an delegate 
    /// for the execution of the command as well as a delegate for a condition to determine 
    /// whether the command can execute, like CanCut
    /// </summary>
    public class CommandBinding<T>: ICommand
    {
        /// <summary>
        /// The _execution delegate used when invoking execute command
        /// </summary>
        private readonly Action<T> _executionDelegate;

        /// <summary>
        /// The condition delegate is used 
        /// </summary>
        private readonly CanExecuteDelegate<T> _canExecuteDelegate;



        /// <summary>
        /// Creates a new command with the given execute action and a default can execute condition
        /// </summary>
        /// <param name="executeCommand">The execute command.</param>
        public CommandBinding(Action<T> executeCommand)
        {
            _executionDelegate = executeCommand;
            // With no condition given, CanExecute always returns true.
            _canExecuteDelegate = CanExecuteCommand;
        }

        /// <summary>
        /// Creates a new command with the given execution and can execute delegates
        /// </summary>
        /// <param name="executeCommand">Executes the command.</param>
        /// <param name="canExecuteDelegate">The can execute delegate to determine whether the command should be allowed to execute.</param>
        public CommandBinding(Action<T> executeCommand, CanExecuteDelegate<T> canExecuteDelegate)
        {
            _executionDelegate = executeCommand;
            _canExecuteDelegate = canExecuteDelegate;
        }


        /// <summary>
        /// Called when CanExecute changes on the command.
        /// </summary>
        public void OnCanExecuteChanged()
        {
            // This must be called by hand; nothing in this class raises CanExecuteChanged on its
            // own.
            if(CanExecuteChanged != null)
                CanExecuteChanged(this, new EventArgs());
        }

        #region ICommand Implementation
        /// <summary>
        /// Determines whether the command can execute based on the current
        /// context of the control.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        /// <returns>Whether to allow the command to execute.</returns>
        public bool CanExecute(object parameter)
        {
            // The cast throws if the parameter is not a T, and a null parameter throws when T is a
            // value type.
            return _canExecuteDelegate(
						(T)parameter);
        }


        /// <summary>
        /// Fires when <see cref="CanExecute"/> changes.
        /// </summary>
        public event EventHandler CanExecuteChanged;



        /// <summary>
        /// Executes the Command action
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        public void Execute(object parameter)
        {
            _executionDelegate((T)parameter);
        }

        #endregion


        /// <summary>
        /// Default delegate used when CanExecute was not specified. Returns true
        /// </summary>
        /// <returns>true</returns>
        private static bool CanExecuteCommand(T cmd)
        {
            return true;
        }
    }
}
