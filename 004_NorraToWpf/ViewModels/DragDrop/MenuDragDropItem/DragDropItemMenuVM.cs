using System.Collections.ObjectModel;

namespace NorraTo.Wpf.ViewModels.DragDrop.MenuDragDropItem
{
    /// <summary>
    /// Контекстное меню ячейки матрицы в режиме конфигурации
    /// </summary>
    public class DragDropItemMenuVM
    {
        /// <summary>
        /// The collection instance never changes; only its contents do.
        /// </summary>
        public ObservableCollection<DragDropItemMenuItemVM> Items { get; } = new ObservableCollection<DragDropItemMenuItemVM>();
    }
}
