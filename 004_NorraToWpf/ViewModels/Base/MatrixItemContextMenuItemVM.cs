/*
 * One context-menu entry for a subscriber button: caption, command with its parameter, an enabled
 * flag and child entries that make up a nested submenu.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace NorraTo.Wpf.ViewModels.Base
{
    /// <summary>
    /// Пункт контекстного меню кнопки абонента
    /// </summary>
    public class MatrixItemContextMenuItemVM
    {
        public string Caption { get; set; }

        public ICommand Command { get; set; }

        public object CommandParameter { get; set; }

        /// <summary>
        /// Entries start enabled, so an item is clickable unless this is set to false.
        /// </summary>
        public bool IsEnabled { get; set; } = true;

        public ObservableCollection<MatrixItemContextMenuItemVM> SubItems { get; } = new ObservableCollection<MatrixItemContextMenuItemVM>();
    }
}
