/*
 * Synchronous ICommand over an action and an optional predicate, both of which receive the command
 * parameter. Bound controls learn of availability changes only when RaiseCanExecuteChanged is
 * called explicitly.
 */
using System;
using System.Windows.Input;

namespace NorraTo.Wpf.Extensions
{
    /// <summary>
    /// Команда, выполняющая делегат.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public DelegateCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // Without a predicate, every parameter, including null, is accepted.
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
