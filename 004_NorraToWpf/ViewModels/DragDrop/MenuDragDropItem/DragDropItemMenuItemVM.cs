/*
 * Represents one entry in a menu that can nest further entries through SubItems, pairing an
 * Abonent with a display name and a command. The constructor binds ItemCommand so that running it
 * raises OnItemCommandDone with whatever Model holds at that moment.
 */
using NorraTo.Wpf.Extensions;
using NorraTo.Wpf.ViewModels;
using System.Collections.ObjectModel;
using System.Windows.Input;
using NorraTo.Domain.Models;

namespace NorraTo.Wpf.ViewModels.DragDrop.MenuDragDropItem
{
    public class DragDropItemMenuItemVM : ViewModelBase
    {
        public Abonent _model;
        public string _name;
        public ICommand _itemCommand;

        public Abonent Model
        {
            get => _model;
            set { SetProperty(ref _model, value); }
        }

        public string Name
        {
            get => _name;
            set { SetProperty(ref _name, value); }
        }

        public ICommand ItemCommand
        {
            get => _itemCommand;
            set { SetProperty(ref _itemCommand, value); }
        }

        public delegate void OnItemDelegate(Domain.Models.Abonent model);
        public event OnItemDelegate OnItemCommandDone;

        /// <summary>
        /// Starts as an empty collection, so a freshly built item has a list with no children
        /// rather than null.
        /// </summary>
        public ObservableCollection<DragDropItemMenuItemVM> _subItems = new ObservableCollection<DragDropItemMenuItemVM>();
        public ObservableCollection<DragDropItemMenuItemVM> SubItems
        {
            get => _subItems;
            set { SetProperty(ref _subItems, value); }
        }

        public DragDropItemMenuItemVM()
        {
            // The lambda ignores the command parameter and reads Model when it runs, not when it
            // is built, so a later Model change is what handlers get; with no subscribers nothing
            // happens.
            ItemCommand = new DelegateCommand((_) => { OnItemCommandDone?.Invoke(Model); });
        }
    }
}
