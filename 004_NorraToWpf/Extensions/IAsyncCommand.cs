using System.Threading.Tasks;
using System.Windows.Input;

namespace NorraTo.Wpf.Extensions
{
    /// <summary>
    /// Defines a command that asynchrony executes an action.
    /// </summary>
    public interface IAsyncCommand : ICommand
    {
        /// <summary>
        /// Executes the command asynchronously.
        /// </summary>
        /// <returns>Return command task.</returns>
        Task ExecuteAsync();

        /// <summary>
        /// Returns indication that the command can be executed.
        /// </summary>
        /// <returns>True, if the command can be executed.</returns>
        bool CanExecute();

        /// <summary>
        /// Raises CanExecuteChanged.
        /// </summary>
        void RaiseCanExecuteChanged();
    }
}
