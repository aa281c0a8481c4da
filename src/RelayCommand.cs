/*
 * ICommand that passes the command parameter to a required action. CanExecute ignores the
 * parameter and is true when no predicate was given; otherwise it returns the predicate's result.
 * A null action throws at construction.
 */
using System;
using System.Windows.Input;

namespace DaltaTix
{
    internal class RelayCommand : ICommand
    {
        private Action<object> _action;
        private Func<bool> _canExecute;

        public RelayCommand(Action<object> action, Func<bool> canExecute = null)
        {
            if (action == null)
            {
                throw new Exception("Must have action");
            }
            _action = action;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        /// <summary>
        /// Handlers attach to CommandManager.RequerySuggested, so WPF re-queries CanExecute on its
        /// own schedule; this class never raises the event itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
            }

            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }

        public void Execute(object parameter)
        {
            _action(parameter);
        }
    }
}
