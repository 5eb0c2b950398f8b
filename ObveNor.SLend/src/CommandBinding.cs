/*
 * Wraps two delegates as a WPF-style ICommand whose Execute and CanExecute cast the untyped
 * parameter to T before calling them. CanExecuteChanged fires only when OnCanExecuteChanged is
 * called.
 */
using System;
using System.Windows.Input;

namespace ObveNor.SLend
{
    public class CommandBinding<T> : ICommand
    {
        private readonly Action<T> _executionDelegate;
        private readonly CanExecuteDelegate<T> _canExecuteDelegate;

        /// <summary>
        /// With no check delegate, CanExecute returns true for any parameter.
        /// </summary>
        public CommandBinding(Action<T> executeCommand)
        {
            _executionDelegate = executeCommand;
            _canExecuteDelegate = e => true;
        }
        public CommandBinding(Action<T> executeCommand, CanExecuteDelegate<T> canExecuteDelegate)
        {
            _executionDelegate = executeCommand;
            _canExecuteDelegate = canExecuteDelegate;
        }

        /// <summary>
        /// Callers must invoke this themselves whenever the check's answer may have changed, so
        /// bound controls re-query CanExecute.
        /// </summary>
        public void OnCanExecuteChanged()
        {
            if (_canExecuteChanged != null)
                _canExecuteChanged(this, new EventArgs());
        }

        #region ICommand Members

        public bool CanExecute(object parameter)
        {
            // The cast runs on every call, so a parameter of another type throws
            // InvalidCastException before the delegate runs.
            return _canExecuteDelegate((T)parameter);

        }
        private event EventHandler _canExecuteChanged;
        public event EventHandler CanExecuteChanged
        {
            add { _canExecuteChanged += value; }
            remove { _canExecuteChanged -= value; }
        }

        public void Execute(object parameter)
        {
            _executionDelegate((T)parameter);
        }


        #endregion
    }

    public delegate bool CanExecuteDelegate<in T>(T parameter);
    public delegate bool CanExecuteDelegate();
}
