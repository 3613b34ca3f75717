/*
 * Wraps an async delegate as a WPF command. Bound controls go through the explicit ICommand
 * members, while code can call CanExecute and ExecuteAsync directly. After every ICommand
 * execution, successful or not, CanExecuteChanged is raised so bound controls query availability
 * again.
 */
using System;
using System.Threading.Tasks;

namespace NorraTo.Wpf.Extensions
{
    /// <summary>
    /// Команда, асинхронно выполняющая делегат.
    /// </summary>
    public class AsyncCommand : IAsyncCommand
    {
        private readonly Func<object, Task> _execute;
        private readonly Func<bool> _canExecute;
        private readonly Action<Exception> _errorHandler;

        /// <summary>
        /// Adapts a parameterless delegate, so the command parameter is ignored.
        /// </summary>
        public AsyncCommand(Func<Task> execute, Func<bool> canExecute)
            : this(_ => execute(), canExecute)
        {
        }

        public AsyncCommand(Func<object, Task> execute, Func<bool> canExecute = null, Action<Exception> errorHandler = null)
        {
            _execute = execute;
            _canExecute = canExecute;
            _errorHandler = errorHandler;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute()
        {
            // Without a predicate the command is always available.
            return _canExecute == null || _canExecute();
        }

        public Task ExecuteAsync()
        {
            // Passes a null parameter. Unlike the ICommand path, it neither catches exceptions nor
            // raises CanExecuteChanged.
            return _execute(null);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        bool System.Windows.Input.ICommand.CanExecute(object parameter)
        {
            return CanExecute();
        }

        /// <summary>
        /// This is async void. An exception is caught only when an error handler was supplied;
        /// otherwise it is rethrown from this method after the finally block runs.
        /// </summary>
        async void System.Windows.Input.ICommand.Execute(object parameter)
        {
            try
            {
                await _execute(parameter);
            }
            catch (Exception e) when (_errorHandler != null)
            {
                _errorHandler(e);
            }
            finally
            {
                RaiseCanExecuteChanged();
            }
        }
    }
}
