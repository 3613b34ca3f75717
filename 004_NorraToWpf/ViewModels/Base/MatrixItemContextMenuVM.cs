using System.Collections.ObjectModel;

namespace NorraTo.Wpf.ViewModels.Base
{
    /// <summary>
    /// Контекстное меню кнопки абонента в матрице оператора
    /// </summary>
    public class MatrixItemContextMenuVM
    {
        /// <summary>
        /// Get-only, so the view stays bound to one collection for the menu's whole lifetime.
        /// </summary>
        public ObservableCollection<MatrixItemContextMenuItemVM> Items { get; } = new ObservableCollection<MatrixItemContextMenuItemVM>();
    }
}
