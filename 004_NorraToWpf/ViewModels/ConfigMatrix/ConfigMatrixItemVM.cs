/*
 * View model for one matrix cell in configuration mode, optionally bound to an abonent through an
 * AbonentPlaceHolder. Most of its commands raise events carrying this cell, so an owner handles
 * add, remove, clear, drag, drop, click and menu opening. ContextMenu is rebuilt on every read and
 * picks one of four layouts from whether the cell has a name and whether it is selected. The
 * empty-cell layout offers abonents from Devices minus AppointAbonents, and picking one raises
 * OnAppointed. Selected and Name raise ContextMenu so bound menus refresh.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using MediatR;
using NorraTo.Domain.Models;
using NorraTo.Wpf.Controls;
using NorraTo.Wpf.Extensions;
using NorraTo.Wpf.ViewModels.DragDrop;
using NorraTo.Wpf.ViewModels.DragDrop.MenuDragDropItem;
using NorraTo.Wpf.ViewModels.Operator.Base;
using NorraTo.Wpf.Windows.Operator;

namespace NorraTo.Wpf.ViewModels.ConfigMatrix
{
    public class ConfigMatrixItemVM : MatrixItemBaseVM
    {
        private int _index;
        public int Index
        {
            get => _index;
            set => SetProperty(ref _index, value);
        }
        
        private int _indexGroup;
        public int IndexGroup
        {
            get => _indexGroup;
            set => SetProperty(ref _indexGroup, value);
        }

        public delegate void OnDroppedDelegate();
        public event OnDroppedDelegate OnDropped;
        public ICommand DroppedCommand { get; set; }
        
        public delegate void OnDraggedDelegate(ConfigMatrixItemVM sender);
        public event OnDraggedDelegate OnDragged;
        public ICommand DragCommand { get; set; }

        public delegate void OnAddedDelegate(ConfigMatrixItemVM sender);
        public event OnAddedDelegate OnAdded;
        public ICommand AddCommand { get; set; }

        public delegate void OnRemovedDelegate(ConfigMatrixItemVM sender);
        public event OnRemovedDelegate OnRemoved;
        public ICommand RemoveCommand { get; set; }

        public delegate void OnCancelSelectedDelegate(ConfigMatrixItemVM sender);
        public event OnCancelSelectedDelegate OnCancelSelected;
        public ICommand CancelSelectedCommand { get; set; }

        public delegate void OnClickedDelegate(ConfigMatrixItemVM sender);
        public event OnClickedDelegate OnClicked;
        public ICommand ClickCommand { get; set; }

        public delegate void OnAppointedDelegate(ConfigMatrixItemVM sender, Abonent model);
        public event OnAppointedDelegate OnAppointed;

        public delegate void OnClearDelegate(ConfigMatrixItemVM sender);
        public event OnClearDelegate OnClear;
        public ICommand ClearCommand { get; set; }

        public delegate void OnMenuOpendDelegate(ConfigMatrixItemVM sender);
        public event OnMenuOpendDelegate OnMenuOpend;
        public ICommand OpenMenuCommand { get; set; }

        public ICommand PropertyCommand { get; set; }

        /// <summary>
        /// The owner fills these lists, and they are read only when an empty-cell menu is built.
        /// Changing them raises nothing, so the menu picks up changes at its next read.
        /// </summary>
        public List<Device> Devices = new List<Device>();
        public List<Abonent> AppointAbonents = new List<Abonent>();

        public DragDropItemMenuVM _contextMenu = new DragDropItemMenuVM();

        public ConfigMatrixItemVM()
        {
            OpenMenuCommand = new DelegateCommand(_ => OnMenuOpend?.Invoke(this));
            DragCommand = new DelegateCommand(_ => { OnDragged?.Invoke(this); });
            DroppedCommand = new DelegateCommand(_ => OnDropped?.Invoke());
            ClickCommand = new DelegateCommand(_ => OnClicked?.Invoke(this));
            AddCommand = new DelegateCommand(_ => OnAdded?.Invoke(this));
            RemoveCommand = new DelegateCommand(_ => OnRemoved?.Invoke(this));
            ClearCommand = new DelegateCommand(_ => OnClear?.Invoke(this));
            // Clears the selection before raising OnCancelSelected, so handlers already see
            // Selected as false.
            CancelSelectedCommand = new DelegateCommand(_ =>
            {
                Selected = false;
                OnCancelSelected?.Invoke(this);
            });
            // Opens the property window modally with the mediator and the current placeholder.
            // _mediatr is assigned only by the two-argument constructor, so the parameterless one
            // leaves it null.
            PropertyCommand = new DelegateCommand(_ =>
            {
                new AbonentConnectPropertyWindow(_mediatr, AbonentPlaceHolder).ShowDialog();
            });
        }
        
        private readonly IMediator _mediatr;

        /// <summary>
        /// Chains to the parameterless constructor first so all commands exist before properties
        /// are set. abonentPlaceHolder must not be null, because its Abonent is read at once.
        /// </summary>
        public ConfigMatrixItemVM(IMediator mediatr, AbonentPlaceHolder abonentPlaceHolder) : this()
        {
            _mediatr = mediatr;
            if (abonentPlaceHolder.Abonent != null)
            {
                // The display name falls back to the abonent Id when Title is null or empty. A
                // missing group gives an empty group name and a white brush.
                Name = !string.IsNullOrEmpty(abonentPlaceHolder.Abonent.Title) ? abonentPlaceHolder.Abonent.Title : abonentPlaceHolder.Abonent.Id;
                GroupName = abonentPlaceHolder.Abonent.Group != null ? abonentPlaceHolder.Abonent.Group.Name : "";
                GroupColor = abonentPlaceHolder.Abonent.Group != null ? abonentPlaceHolder.Abonent.Group.Color.ToHexColor().ToBrush() : System.Windows.Media.Brushes.White;
                AbonentPlaceHolder = abonentPlaceHolder;
                Alias = abonentPlaceHolder.Abonent.Alias;
            }
            else
            {
                // An unbound placeholder is still stored, and its text fields are set to empty
                // strings rather than left null.
                Name = "";
                GroupName = "";
                GroupColor = System.Windows.Media.Brushes.White;
                AbonentPlaceHolder = abonentPlaceHolder;
                Alias = "";
            }
        }

        private bool _selected;
        public bool Selected
        {
            get => _selected;
            set
            {
                // ContextMenu depends on Selected, so its change is raised too, even when the
                // value did not change.
                SetProperty(ref _selected, value);
                OnPropertyChanged(nameof(ContextMenu));
            }
        }

        public override string Name
        {
            get => _name;
            set
            {
                // ContextMenu reads HasName, so a rename can switch the menu between the named and
                // empty layouts. The three dependent notifications are raised unconditionally.
                SetProperty(ref _name, value);
                OnPropertyChanged(nameof(FullName));
                OnPropertyChanged(nameof(HasName));
                OnPropertyChanged(nameof(ContextMenu));
            }
        }

        private bool _canBeAccept;
        public bool CanBeAccept
        {
            get => _canBeAccept;
            set => SetProperty(ref _canBeAccept, value);
        }

        /// <summary>
        /// Each read builds a new menu. Named cells get add, remove, clear and properties; empty
        /// cells get add, remove and an assign submenu. A selected cell appends cancel-selection at
        /// the end of either layout.
        /// </summary>
        public DragDropItemMenuVM ContextMenu
        {
            get
            {
                if (HasName)
                {
                    if (Selected == false)
                        return GetMenuForFulled();
                    else
                        return GetMenuForFulledSelected();
                }
                else
                {
                    if (Selected == false)
                        return GetMenuForEmpty();
                    else
                        return GetMenuForEmptySelected();
                }
            }
        }

        /// <summary>
        /// Entries shared by every layout, in this order: add abonent, then remove.
        /// </summary>
        private DragDropItemMenuVM GetMenuForAll()
        {
            return new DragDropItemMenuVM
            {
                Items =
                {
                    new DragDropItemMenuItemVM { Name = "Добавить абонента", ItemCommand = AddCommand },
                    new DragDropItemMenuItemVM { Name = "Удалить", ItemCommand = RemoveCommand }
                }
            };
        }

        private DragDropItemMenuVM GetMenuForFulledSelected()
        {
            var menu = GetMenuForFulled();
            menu.Items.Add(new DragDropItemMenuItemVM { Name = "Отменить выделение", ItemCommand = CancelSelectedCommand });
            return menu;
        }

        private DragDropItemMenuVM GetMenuForFulled()
        {
            var menu = GetMenuForAll();
            menu.Items.Add(new DragDropItemMenuItemVM { Name = "Очистить", ItemCommand = ClearCommand });
            menu.Items.Add(new DragDropItemMenuItemVM { Name = "Свойства...", ItemCommand = PropertyCommand });
            return menu;
        }

        private DragDropItemMenuVM GetMenuForEmptySelected()
        {
            var menu = GetMenuForEmpty();
            menu.Items.Add(new DragDropItemMenuItemVM { Name = "Отменить выделение", ItemCommand = CancelSelectedCommand });
            return menu;
        }

        /// <summary>
        /// Builds an assign submenu with one entry per device. Each entry lists that device's
        /// abonents not in AppointAbonents, using LINQ Except, which also drops duplicates. They
        /// are sorted by Title, or by Id when Title is empty. A device with no abonents left still
        /// gets an entry, with an empty submenu.
        /// </summary>
        private DragDropItemMenuVM GetMenuForEmpty()
        {
            var menu = GetMenuForAll();
            var items = new System.Collections.ObjectModel.ObservableCollection<DragDropItemMenuItemVM>();
            foreach (var device in Devices)
            {
                var deviceName = !string.IsNullOrEmpty(device.Title) ? device.Title : device.Id;
                var subItems = new System.Collections.ObjectModel.ObservableCollection<DragDropItemMenuItemVM>();
                var abonents = device.Abonents.Except(AppointAbonents).OrderBy(i => !string.IsNullOrEmpty(i.Title) ? i.Title : i.Id).ToList();
                foreach (var abonent in abonents)
                {
                    var abonentName = !string.IsNullOrEmpty(abonent.Title) ? abonent.Title : abonent.Id;
                    // The label reads "Group: Name" when the abonent has a group and is just the
                    // name otherwise. The abonent itself is kept as Model.
                    var abonentGroup = abonent.Group != null ? abonent.Group.Name + ": " : "";
                    var item = new DragDropItemMenuItemVM
                    {
                        Name = $"{abonentGroup}{abonentName}",
                        Model = abonent
                    };
                    // Appoint is subscribed to each new item's OnItemCommandDone event and
                    // receives the abonent that event passes; every menu rebuild creates and
                    // subscribes fresh items.
                    item.OnItemCommandDone += Appoint;
                    subItems.Add(item);
                }
                items.Add(new DragDropItemMenuItemVM { Name = deviceName, SubItems = subItems });
            }
            menu.Items.Add(new DragDropItemMenuItemVM { Name = "Назначить", SubItems = items });

            return menu;
        }

        /// <summary>
        /// Creates a new preview control on every read.
        /// </summary>
        public DragDropPreviewBase PreviewControl => new DragPreviewMatrixItemListControl();

        /// <summary>
        /// Forwards the abonent picked from the assign submenu, together with this cell, to
        /// OnAppointed subscribers.
        /// </summary>
        private void Appoint(Abonent model)
        {
            OnAppointed?.Invoke(this, model);
        }
    }
}
