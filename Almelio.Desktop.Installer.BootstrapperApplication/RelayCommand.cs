/*
 * Adapts an execute delegate and an optional predicate to WPF's ICommand, so view models can
 * expose actions to bindings.
 */
using System;
using System.Windows.Input;

namespace Almelio.Desktop.Installer.BootstrapperApplication
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        #region ICommand Members

        /// <summary>
        /// Forwarded to CommandManager.RequerySuggested, so WPF re-evaluates CanExecute on its own,
        /// for example after input, without this class raising anything.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // Without a predicate the command is always enabled.
            return _canExecute == null ? true : _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            // Execute does not consult CanExecute, so callers other than WPF must check it first.
            _execute(parameter);
        }

        #endregion // ICommand Members
    }
}
