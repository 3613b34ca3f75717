using NorraTo.Domain.Models;
using NorraTo.Wpf.ViewModels;

namespace NorraTo.Wpf
{
    /// <summary>
    /// Представление окна.
    /// </summary>
    public interface IMainWindow
    {
        /// <summary>
        /// Возвращает текущего пользователя.
        /// </summary>
        /// <returns>Текущий пользователь.</returns>
        User GetCurrentUser();

        /// <summary>
        /// Выполняет выход пользователя из приложения.
        /// </summary>
        void Logout(string oldlogin, string oldpwd);
    }
}
