/*
 * Holds the configuration view of an operator matrix: a list of groups, each holding item view
 * models that wrap abonent placeholders. Consecutive placeholders with the same group are
 * collected into one group, then laid out by MatrixItemSorter against the current geometry. Edits
 * such as appoint, clear, add, remove and drag-drop turn the current matrix into a flat
 * placeholder list, rebuild groups from it and merge them into the existing Groups in place
 * through UpdateItems. Group and item events are wired by SetIndexesAndEvents and removed by
 * UnbindEvents, so every regrouping unbinds first and rebinds afterwards. Selection is kept in
 * _selectedItems, and drag targets are found by hit-testing the item controls on screen.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using NorraTo.Application.Store;
using NorraTo.Domain.Models;
using NorraTo.Wpf.Controls;
using NorraTo.Wpf.Extensions;
using NorraTo.Wpf.ViewModels.DragDrop;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace NorraTo.Wpf.ViewModels.ConfigMatrix
{
    using DragDrop = NorraTo.Wpf.ViewModels.DragDrop.DragDrop;

    /// <summary>
    /// Config-mode matrix view model built on MatrixBaseVM; Groups and RowCount come from the base
    /// class.
    /// </summary>
    public class ConfigMatrixVM : MatrixBaseVM<ConfigGroupVM, ConfigMatrixItemVM>
    {
        private readonly IMediator _mediatr;
        private readonly DomainStore _store;
        private readonly ILogger<ConfigMatrixVM> _logger;
        private readonly ViewModelFactory _vmFactory;
        
        /// <summary>
        /// Group that AddItemByAbonent is currently appending to; it is replaced whenever the group
        /// name changes or is empty.
        /// </summary>
        private ConfigGroupVM _lastGroup;
        /// <summary>
        /// Item under the cursor during a drag that will receive the dropped selection, or null
        /// when the cursor is over no valid target.
        /// </summary>
        private ConfigMatrixItemVM _targetItem;

        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                SetProperty(ref _name, value);
            }
        }
        /// <summary>
        /// Builds a new flattened collection on every read, in group order then item order, so
        /// frequent calls allocate and the result does not track later changes.
        /// </summary>
        public ObservableCollection<ConfigMatrixItemVM> Items
        {
            get
            {
                ObservableCollection<ConfigMatrixItemVM> matrixItems = new ObservableCollection<ConfigMatrixItemVM>();
                if (Groups != null)
                    foreach (var group in Groups)
                        if (group.Items != null)
                            foreach (var item in group.Items)
                                matrixItems.Add(item);
                return matrixItems;
            }
        }

        public ICommand AddItemCommand { get; set; }

        /// <summary>
        /// Sorted by title, or by Id where the title is empty; this list is handed by reference to
        /// every item that has no name.
        /// </summary>
        public List<Device> Devices { get; private set; } = new List<Device>();
        /// <summary>
        /// Abonents already placed in the matrix; unnamed items get this list by reference, and
        /// Item_OnMenuOpend hands the current list over again because clear and remove replace it
        /// with a new list.
        /// </summary>
        public List<Abonent> AppointAbonents = new List<Abonent>();
        /// <summary>
        /// Kept in selection order; GetNewMatrixLayout inserts dragged items at the drop point in
        /// this order.
        /// </summary>
        private List<ConfigMatrixItemVM> _selectedItems = new List<ConfigMatrixItemVM>();
        /// <summary>
        /// Builds the initial groups either from the board's placeholders or, with no board, from
        /// empty placeholders, then wires events and sets up drag-drop.
        /// </summary>
        public ConfigMatrixVM(IMediator mediatr, DomainStore store, ILogger<ConfigMatrixVM> logger, ViewModelFactory vmFactory, OperatorBoard operatorBoard, GeometryBaseVM currentGeometryMatrix)
        {
            _mediatr = mediatr;
            _store = store;
            _logger = logger;
            _vmFactory = vmFactory;
            this.currentGeometryMatrix = currentGeometryMatrix;
            // Any geometry change marks the matrix as having unsaved changes until MatrixRecreate
            // clears the flag.
            this.currentGeometryMatrix.Changed += SetHasUnsavedChanges;
            Devices = _store.Devices.OrderBy(i => string.IsNullOrEmpty(i.Title) ? i.Id : i.Title).ToList();
            if (operatorBoard != null)
            {
                if (operatorBoard.SwitchBoard != null)
                {
                    foreach (AbonentPlaceHolder abonentPlaceHolder in operatorBoard.SwitchBoard.AbonentPlaceHolders)
                    {
                        this.AddItem(abonentPlaceHolder);
                        if (abonentPlaceHolder.IsSetted)
                        {
                            // Only placeholders that already hold an abonent are recorded, so
                            // appointing that abonent again is refused later.
                            AppointAbonents.Add(abonentPlaceHolder.Abonent);
                        }
                    }
                }
                this._operatorBoard = operatorBoard;
                Name = operatorBoard.Title;
            }
            else
            {
                // Empty placeholders have no group name, so each one starts its own group: 200
                // placeholders become 200 one-item groups.
                for (int i = 0; i < 200; i++)
                {
                    this.AddItem(new AbonentPlaceHolder());
                }
            }
            // Runs after all items are added, so indexes reflect final positions before handlers
            // are attached.
            SetIndexesAndEvents(Groups, true);

            DragDrop.OnPreviewMouseMoveDone += DragDrop_OnPreviewMouseMoved;
            DragDrop.DragDropStarted += DragDrop_DragDropStarted;

            // These settings are assigned on the DragDrop type itself, so they apply to every
            // drag, not just this matrix.
            DragDrop.CursorOffsetX = 20;
            DragDrop.CursorOffsetY = 15;
            DragDrop.DefaultDragDropContainerName = "OverlayCanvas";
            DragDrop.DefaultDragDropTargetName = "ScrollerConfigMatrix";
            DragDrop.DefaultDragDropPreviewControl = new DragPreviewMatrixItemListControl();

            _matrixControl = null;
            _matrixItemsControlList = null;

            // The selection is empty at this point, so this always sets the static flag to false.
            SelectedMoreThanOne = _selectedItems != null && _selectedItems.Count > 1;

        }



        /// <summary>
        /// Static, so it is shared by every instance of this view model.
        /// </summary>
        public static bool SelectedMoreThanOne;

        private GeometryBaseVM currentGeometryMatrix;
        public GeometryBaseVM CurrentGeometryMatrix => currentGeometryMatrix;

        

        /// <summary>
        /// Time of the last auto-scroll during a drag; scrolls are spaced at least 200 ms apart.
        /// </summary>
        private DateTime _cursorMoveTime = new DateTime();
        /// <summary>
        /// Item controls cached when a drag starts and cleared on drop, so hit-testing does not
        /// walk the visual tree on every mouse move.
        /// </summary>
        private List<ConfigItemControl> _matrixItemsControlList = null;
        private ConfigMatrixControl _matrixControl = null;



        /// <summary>
        /// Set by geometry changes and by UpdateItems, and cleared only at the end of
        /// MatrixRecreate.
        /// </summary>
        public bool HasUnsavedChanges { get; set; } = false;

        private void SetHasUnsavedChanges()
        {
            HasUnsavedChanges = true;
        }

        /// <summary>
        /// Removes every subscription made by the constructor and SetIndexesAndEvents; it must run
        /// before groups are replaced or rebound, otherwise handlers would fire twice.
        /// </summary>
        public void UnbindEvents()
        {
            currentGeometryMatrix.Changed -= SetHasUnsavedChanges;
            DragDrop.OnPreviewMouseMoveDone -= DragDrop_OnPreviewMouseMoved;
            DragDrop.DragDropStarted -= DragDrop_DragDropStarted;
            foreach (ConfigGroupVM group in Groups)
            {
                group.OnClicked -= Group_OnClicked;
                group.OnDropped -= Item_OnDropped;
                foreach (ConfigMatrixItemVM item in group.Items)
                {
                    item.OnDropped -= Item_OnDropped;
                    item.OnClicked -= Item_OnClicked;
                    item.OnMenuOpend -= Item_OnMenuOpend;
                    item.OnAdded -= Item_OnAdded;
                    item.OnRemoved -= Item_OnRemoved;
                    item.OnAppointed -= Item_OnAppoint;
                    item.OnClear -= Item_OnClear;
                    item.OnCancelSelected -= Item_OnCancelSelected;
                }
            }
        }

        /// <summary>
        /// Switches to a new geometry and re-lays out the current groups with it, then rebinds all
        /// events and asks the view to rebuild its group list.
        /// </summary>
        public void SortAndBindEvents(GeometryBaseVM geometry, bool useItemCount = false)
        {
            UnbindEvents();
            currentGeometryMatrix = geometry;
            currentGeometryMatrix.Changed += SetHasUnsavedChanges;

            DragDrop.OnPreviewMouseMoveDone += DragDrop_OnPreviewMouseMoved;
            DragDrop.DragDropStarted += DragDrop_DragDropStarted;

            // The item count passed here is taken from the current Groups, before sorting.
            this.Groups = MatrixItemSorter.GetSortedGroupMatrix<ConfigGroupVM, ConfigMatrixItemVM>(this.Groups, Items.Count, geometry, OperatorMatrixModeValue.ConfigMode, RowCount, useItemCount);
            SetIndexesAndEvents(Groups, true);

            // Raised after indexes and events are in place, so listeners see the final layout.
            RecreateGroupList?.Invoke();
        }

        /// <summary>
        /// Appends one placeholder to the group being filled and returns the new item; the group is
        /// added to groups only when its first item arrives.
        /// </summary>
        public ConfigMatrixItemVM AddItemByAbonent(AbonentPlaceHolder abonentPlaceHolder, ObservableCollection<ConfigGroupVM> groups)
        {
            string groupName = (abonentPlaceHolder.Abonent != null && abonentPlaceHolder.Abonent.Group != null) ? abonentPlaceHolder.Abonent.Group.Name : "";
            Group group = (abonentPlaceHolder.Abonent != null) ? abonentPlaceHolder.Abonent.Group : null;
            SolidColorBrush color = (abonentPlaceHolder.Abonent != null && abonentPlaceHolder.Abonent.Group != null) ? abonentPlaceHolder.Abonent.Group.Color.ToHexColor().ToBrush() : Brushes.White;

            // A named group continues only when the name matches the previous one. Example:
            // placeholders in groups g1, g1, none, none, g1 give four groups, [g1,g1], [none],
            // [none], [g1], because an empty name always opens a new group and the last g1 follows
            // an empty one.
            if (_lastGroup == null || _lastGroup.Name != groupName || string.IsNullOrEmpty(groupName))
            {
                // Items.Count counts the items in this.Groups, not in the groups collection being
                // filled.
                _lastGroup = new ConfigGroupVM(color, groupName, group, Items.Count, new ObservableCollection<ConfigMatrixItemVM>());
            }
            ConfigMatrixItemVM item = new ConfigMatrixItemVM(this._mediatr, abonentPlaceHolder);
            // Every item takes its size and border text margin from the static values on
            // MatrixItemSorter.
            item.WidthItem = MatrixItemSorter.WidthMatrixItem;
            item.HeightItem = MatrixItemSorter.HeightMatrixItem;
            item.BorderTextMargin = string.Join(",", MatrixItemSorter.MatrixItemBorderNameTextMargin);
            _lastGroup.Items.Add(item);
            // The first item marks a newly created group, so the group is added once and later
            // items only grow it.
            if (_lastGroup.Items.Count == 1)
            {
                groups.Add(_lastGroup);
            }

            return item;
        }


        public void AddItem(AbonentPlaceHolder abonentPlaceHolder)
        {
            AddItemByAbonent(abonentPlaceHolder, this.Groups);
        }

        /// <summary>
        /// Builds a fresh group collection from a flat placeholder list without touching Groups.
        /// </summary>
        public ObservableCollection<ConfigGroupVM> BuildMatrix(List<AbonentPlaceHolder> abonents)
        {
            ObservableCollection<ConfigGroupVM> groups = new ObservableCollection<ConfigGroupVM>();
            // Cleared so the first placeholder cannot be merged into a group left over from an
            // earlier build.
            this._lastGroup = null;

            foreach (AbonentPlaceHolder abonent in abonents)
            {
                AddItemByAbonent(abonent, groups);
            }
            // Points _lastGroup back at the last displayed group, so a later AddItem keeps
            // appending to Groups and not to the collection just returned.
            if (this.Groups != null && this.Groups.Count > 0)
            {
                this._lastGroup = this.Groups[this.Groups.Count - 1];
            }
            return groups;
        }

        /// <summary>
        /// Writes each group's position and each item's position inside its group and its group
        /// position. With setEvents true it also subscribes handlers, so it must not be called
        /// twice without UnbindEvents in between.
        /// </summary>
        private void SetIndexesAndEvents(ObservableCollection<ConfigGroupVM> items, bool setEvents = true)
        {
            for (int groupIndex = 0; groupIndex < items.Count; groupIndex++)
            {
                var group = items[groupIndex];
                group.Index = groupIndex;
                if (setEvents)
                {
                    group.OnClicked += Group_OnClicked;
                    group.OnDropped += Item_OnDropped;
                }

                for (int countItem = 0; countItem < group.Items.Count; countItem++)
                {
                    var item = group.Items[countItem];
                    item.Index = countItem;
                    item.IndexGroup = groupIndex;
                    if (setEvents)
                    {
                        item.OnDropped += Item_OnDropped;
                        item.OnClicked += Item_OnClicked;
                        item.OnMenuOpend += Item_OnMenuOpend;
                        item.OnAdded += Item_OnAdded;
                        item.OnRemoved += Item_OnRemoved;
                        item.OnAppointed += Item_OnAppoint;
                        item.OnClear += Item_OnClear;
                        item.OnCancelSelected += Item_OnCancelSelected;
                    }
                    // Items without a name receive the shared device and appointed lists used by
                    // their menus; named items get an empty device list.
                    if (!item.HasName)
                    {
                        item.Devices = Devices;
                        item.AppointAbonents = AppointAbonents;
                    }
                    else
                    {
                        item.Devices = new List<Device>();
                    }
                }
            }
        }

        /// <summary>
        /// Flattens the matrix into its placeholders in display order, the form that UpdateItems
        /// takes back.
        /// </summary>
        public List<AbonentPlaceHolder> GetCurrentMatrix()
        {
            List<AbonentPlaceHolder> abonent = new List<AbonentPlaceHolder>();
            if (Groups != null)
            {
                foreach (ConfigGroupVM group in Groups)
                {
                    if (group.Items != null)
                    {
                        foreach (ConfigMatrixItemVM item in group.Items)
                            abonent.Add(item.AbonentPlaceHolder);
                    }
                }
            }
            return abonent;
        }

        /// <summary>
        /// Returns the flat layout with every selected item moved to just after the target, then
        /// newLine if one is given. Example: items a,b,c,d with b selected and d as target give
        /// a,c,d,b.
        /// </summary>
        private List<AbonentPlaceHolder> GetNewMatrixLayout(int targetIndexGroup, int targetIndex, AbonentPlaceHolder newLine = null)
        {
            List<AbonentPlaceHolder> result = new List<AbonentPlaceHolder>();

            // Selected items are matched by their index pair, not by reference.
            List<(int index, int groupIndex)>? selectedItems = _selectedItems == null ? null : _selectedItems
                .Select(i => (index: i.Index, groupIndex: i.IndexGroup))
                .ToList();

            foreach (ConfigGroupVM group in Groups)
            {
                foreach (ConfigMatrixItemVM item in group.Items)
                {
                    // Selected items are skipped at their old place and added again after the
                    // target.
                    if (selectedItems != null && selectedItems.Where(n => n.index == item.Index && n.groupIndex == item.IndexGroup).Any())
                    {
                        continue;
                    }
                    if (item.IndexGroup == targetIndexGroup && item.Index == targetIndex)
                    {
                        result.Add(item.AbonentPlaceHolder);
                        if (_selectedItems != null)
                        {
                            foreach (ConfigMatrixItemVM i in _selectedItems)
                                result.Add(i.AbonentPlaceHolder);
                        }

                        if (newLine != null)
                            result.Add(newLine);
                    }
                    else
                    {
                        result.Add(item.AbonentPlaceHolder);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Selects every item in the group if any of them is unselected; if all are selected, it
        /// clears the whole group.
        /// </summary>
        private void Group_OnClicked(ConfigGroupVM sender)
        {
            bool value = sender.Items.Where(i => !i.Selected).Any() ? true : false;
            foreach (var item in sender.Items)
                SelectItem(item, value);
        }

        /// <summary>
        /// Completes a drop: moves the selection after the target, if there is one, and clears all
        /// drop highlights and cached controls.
        /// </summary>
        private void Item_OnDropped()
        {
            // Cleared first so that mouse-move handling stops hit-testing while the matrix is
            // rebuilt.
            DragDrop.IsDragging = false;
            if (_targetItem != null)
            {
                _targetItem.CanBeAccept = false;
                UpdateItems(GetNewMatrixLayout(_targetItem.IndexGroup, _targetItem.Index));
                _targetItem = null;
            }
            foreach (ConfigGroupVM group in Groups)
                foreach (ConfigMatrixItemVM item in group.Items)
                    item.CanBeAccept = false;

            _matrixControl = null;
            _matrixItemsControlList = null;
        }

        /// <summary>
        /// Adds or removes the item in _selectedItems without creating duplicates, sets its
        /// Selected flag and recomputes the static SelectedMoreThanOne.
        /// </summary>
        private void SelectItem(ConfigMatrixItemVM sender, bool selected)
        {
            if (selected)
            {
                if (!_selectedItems.Contains(sender))
                    _selectedItems.Add(sender);
            }
            else
            {
                if (_selectedItems.Contains(sender))
                    _selectedItems.Remove(sender);
            }
            sender.Selected = selected;

            SelectedMoreThanOne = _selectedItems != null && _selectedItems.Count > 1;
        }

        private void Item_OnClicked(ConfigMatrixItemVM sender)
        {
            SelectItem(sender, !sender.Selected);
        }

        /// <summary>
        /// Hands the item the current AppointAbonents list, because clear and remove replace that
        /// list with a new one.
        /// </summary>
        private void Item_OnMenuOpend(ConfigMatrixItemVM sender)
        {
            sender.AppointAbonents = AppointAbonents;
        }

        /// <summary>
        /// Places an abonent into the item's placeholder, unless that abonent already sits
        /// somewhere in the matrix.
        /// </summary>
        private void Item_OnAppoint(ConfigMatrixItemVM sender, Abonent model)
        {
            // Compares only placeholders that hold an abonent, so empty placeholders never cause a
            // conflict.
            if (GetCurrentMatrix().Where(i => i.IsSetted).Select(i => i.Abonent).Contains(model))
            {
                // The clicked item is selected before the warning is shown.
                this.SelectItem(sender, true);
                MessageBox.Show("Данный абонент уже присутствует в матрице.", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            sender.Replace(new AbonentPlaceHolder(model));
            AppointAbonents.Add(model);
            // Selection is cleared and only the appointed item is selected again; UpdateItems then
            // keeps it selected by its placeholder.
            Reset();
            SelectItem(sender, true);

            // The group of the placeholder may have changed, so the matrix is regrouped from the
            // flat list.
            UpdateItems(GetCurrentMatrix());
        }

        /// <summary>
        /// Empties the placeholders of all selected items after confirmation, making sure the item
        /// that raised the event is part of the selection.
        /// </summary>
        private void Item_OnClear(ConfigMatrixItemVM sender)
        {
            if (!_selectedItems.Contains(sender))
            {
                SelectItem(sender, true);
            }
            if (_selectedItems != null && _selectedItems.Count > 0)
            {
                string message;
                // The message changes with the count: one item or several.
                if (_selectedItems.Count == 1)
                    message = "Вы действительно хотите очистить выделенную кнопку?";
                else
                    message = "Вы действительно хотите очистить все выбранные кнопки?";

                if (MessageBox.Show(message, "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    List<Abonent> clearedAbonents = new List<Abonent>();

                    // Selected items that are already empty are left as they are.
                    foreach (ConfigMatrixItemVM item in _selectedItems)
                        if (item.AbonentPlaceHolder.Abonent != null)
                        {
                            clearedAbonents.Add(item.AbonentPlaceHolder.Abonent);
                            item.Replace(new AbonentPlaceHolder());
                        }

                    // Except creates a new list with duplicates removed; items holding the old
                    // list reference get the new one in the next SetIndexesAndEvents or when their
                    // menu opens.
                    AppointAbonents = AppointAbonents.Except(clearedAbonents).ToList();

                    UpdateItems(GetCurrentMatrix());
                }
            }
        }

        /// <summary>
        /// Only removes the item from the list; its Selected flag and SelectedMoreThanOne stay as
        /// they were.
        /// </summary>
        private void Item_OnCancelSelected(ConfigMatrixItemVM sender)
        {
            _selectedItems.Remove(sender);
        }

        /// <summary>
        /// Inserts an empty placeholder right after the sender and selects it.
        /// </summary>
        private void Item_OnAdded(ConfigMatrixItemVM sender)
        {
            // Selection is cleared first, so GetNewMatrixLayout moves nothing and only inserts the
            // new placeholder.
            this.Reset();
            UpdateItems(GetNewMatrixLayout(sender.IndexGroup, sender.Index, new AbonentPlaceHolder()));
            // Relies on the new empty placeholder, which has no group name, forming its own group
            // just after the sender's group.
            var addedItem = Groups[sender.IndexGroup + 1].Items[0];
            SelectItem(addedItem, true);
        }

        /// <summary>
        /// Removes the item from its group and renumbers the items left in it, so the Index values
        /// of other selected items in the same group stay correct during a multi-delete.
        /// </summary>
        private void removeItem(ConfigMatrixItemVM sender)
        {
            int groupIndex = sender.IndexGroup;
            Groups[groupIndex].Items.RemoveAt(sender.Index);
            if (Groups[groupIndex].Items.Count > 0)
            {
                for (int i = 0; i < Groups[groupIndex].Items.Count; i++)
                {
                    Groups[groupIndex].Items[i].Index = i;
                }
            }
        }

        /// <summary>
        /// Deletes the sender, or all selected items if more than one is selected, after
        /// confirmation, and rebuilds the matrix from what remains.
        /// </summary>
        private void Item_OnRemoved(ConfigMatrixItemVM sender)
        {
            // Snapshot taken before removal; deleted placeholders are taken out of it and the rest
            // is passed to UpdateItems.
            List<AbonentPlaceHolder> abonentPlaceHolders = GetCurrentMatrix();
            // The sender is always added to the selection, so a single right-clicked item counts
            // toward the selection size; if the user cancels, it stays selected.
            this.SelectItem(sender, true);
            if (_selectedItems != null && _selectedItems.Count > 1)
            {
                List<Abonent> clearedAbonents = new List<Abonent>();

                if (MessageBox.Show("Вы действительно хотите удалить все выбранные кнопки?", "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {

                    foreach (ConfigMatrixItemVM item in _selectedItems)
                    {
                        if (item.AbonentPlaceHolder.IsSetted)
                        {
                            clearedAbonents.Add(item.AbonentPlaceHolder.Abonent);
                        }
                        // Empty groups left behind stay in Groups until UpdateItems rebuilds from
                        // the remaining placeholders.
                        removeItem(item);
                        abonentPlaceHolders.Remove(item.AbonentPlaceHolder);

                    }
                    AppointAbonents = AppointAbonents.Except(clearedAbonents).ToList();
                    UpdateItems(abonentPlaceHolders);
                }
            }
            else
            {
                if (MessageBox.Show("Вы действительно хотите удалить выбранную кнопку?", "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {

                    removeItem(sender);
                    abonentPlaceHolders.Remove(sender.AbonentPlaceHolder);
                    // Clears the list without unsetting Selected flags; UpdateItems resets and
                    // reselects afterwards.
                    this._selectedItems.Clear();
                    if (sender.AbonentPlaceHolder.IsSetted)
                    {
                        AppointAbonents.Remove(sender.AbonentPlaceHolder.Abonent);
                    }
                    UpdateItems(abonentPlaceHolders);
                }
            }
            OnPropertyChanged(nameof(SelectedMoreThanOne));
        }

        public void Reset()
        {
            Reset(true);
        }

        /// <summary>
        /// Clears the selection, when asked to, and removes every drop highlight and the current
        /// drop target.
        /// </summary>
        private void Reset(bool resetSelectedItems)
        {
            if (resetSelectedItems)
            {
                if (this._selectedItems != null)
                {
                    foreach (var item in _selectedItems)
                    {
                        item.Selected = false;
                    }
                }
                this._selectedItems.Clear();
            }
            if (this._targetItem != null)
            {
                this._targetItem.CanBeAccept = false;
                this._targetItem = null;
            }
            foreach (ConfigGroupVM group in this.Groups)
                foreach (ConfigMatrixItemVM item in group.Items)
                    item.CanBeAccept = false;
            OnPropertyChanged(nameof(SelectedMoreThanOne));
        }

        /// <summary>
        /// Reloads the matrix from the given board, or from the stored board when none is given;
        /// with neither, it only re-lays out the current groups.
        /// </summary>
        public void MatrixRecreate(OperatorBoard? operatorBoard = null)
        {
            if (operatorBoard == null)
            {
                if (_operatorBoard == null)
                {
                    SortAndBindEvents(currentGeometryMatrix);
                    return;
                }
                operatorBoard = _operatorBoard;
            }

            // Old groups are unbound before Groups is replaced, because after the swap
            // UnbindEvents could no longer reach them.
            UnbindEvents();

            // These handlers, and the Changed handler added below, are removed and added again by
            // SortAndBindEvents, so each ends up subscribed once.
            DragDrop.OnPreviewMouseMoveDone += DragDrop_OnPreviewMouseMoved;
            DragDrop.DragDropStarted += DragDrop_DragDropStarted;

            _selectedItems.Clear();
            _targetItem = null;


            // A board without a switch board leaves the current groups unbound and unchanged.
            if (operatorBoard == null || operatorBoard.SwitchBoard == null)
                return;


            Name = operatorBoard.Title;


            if (operatorBoard.SwitchBoard.AbonentPlaceHolders == null)
                return;


            _lastGroup = null;

            // ToList makes a separate list to build from, leaving the board's own collection as it
            // is.
            var groups = BuildMatrix(operatorBoard.SwitchBoard.AbonentPlaceHolders.ToList());
            Groups = groups;

            currentGeometryMatrix.Changed += SetHasUnsavedChanges;
            SortAndBindEvents(currentGeometryMatrix);
            SelectedMoreThanOne = _selectedItems != null && _selectedItems.Count > 1;

            // A freshly loaded board counts as saved, even though SortAndBindEvents may have
            // changed the layout.
            HasUnsavedChanges = false;
        }

        /// <summary>
        /// True when there are more items than cells. Example: 4 columns by 5 rows hold 20, so 21
        /// items overflow.
        /// </summary>
        public override bool MatrixIsOverflow
        {
            get
            {
                return this.Items.Count > currentGeometryMatrix.CountColumn * currentGeometryMatrix.CountRow;
            }
        }

        /// <summary>
        /// When a drag starts, the dragged item, or every item of a dragged group, is added to the
        /// selection, which is what gets moved; then the on-screen controls are cached for
        /// hit-testing.
        /// </summary>
        private void DragDrop_DragDropStarted(Object dataContext)
        {
            if (dataContext is not null)
            {
                if (dataContext is ConfigMatrixItemVM itemVM)
                {
                    SelectItem(itemVM, true);
                }
                else if (dataContext is ConfigGroupVM groupVM)
                {
                    foreach (var item in groupVM.Items)
                    {
                        SelectItem(item, true);
                    }
                }
                InitMatrixItemsControlList();
            }
        }

        /// <summary>
        /// Finds the matrix control in the operator window and caches it and all its item controls;
        /// it stops quietly if either is missing.
        /// </summary>
        private void InitMatrixItemsControlList()
        {
            // SingleOrDefault throws if more than one OperatorWindow is open.
            var window = System.Windows.Application.Current.Windows.OfType<Window>().Where(w => w.GetType() == typeof(OperatorWindow)).SingleOrDefault();
            if (window == null)
                return;

            _matrixControl = ControlFinder.FindVisualChildren<ConfigMatrixControl>(window).FirstOrDefault();

            if (_matrixControl == null)
                return;

            var grid = ControlFinder.FindVisualChildren<Grid>(_matrixControl).FirstOrDefault();
            double columnActualWidth = grid.ColumnDefinitions[0].ActualWidth;
            double rowActualHeight = grid.RowDefinitions[0].ActualHeight;
            

            _matrixItemsControlList = ControlFinder.FindVisualChildren<ConfigItemControl>(_matrixControl).ToList();
        }

        /// <summary>
        /// During a drag, highlights the first unselected item under the cursor as the drop target
        /// and scrolls the matrix when the cursor nears its top or bottom edge.
        /// </summary>
        private void DragDrop_OnPreviewMouseMoved(DragDrop dragDrop)
        {
            if (!DragDrop.IsDragging)
                return;

            if (_selectedItems == null || _selectedItems.Count == 0)
                return;

            Point mousePosition = Mouse.GetPosition(_matrixControl);


            // Full cell width is the item width plus left and right margins: indices 0 and 2 of
            // the margin array.
            int itemWidthFull = MatrixItemSorter.WidthMatrixItem + MatrixItemSorter.WidthMatrixItemMargin[0] + MatrixItemSorter.WidthMatrixItemMargin[2];
            // Full cell height adds top and bottom margins (indices 1 and 3 of the same array)
            // plus the group header height.
            int itemHeightFull = MatrixItemSorter.HeightMatrixItem + MatrixItemSorter.WidthMatrixItemMargin[1] + MatrixItemSorter.WidthMatrixItemMargin[3] + MatrixItemSorter.GetHeightGroup();

            // The cache may be empty if the drag started before the window was found, so a lookup
            // is tried again here.
            if (_matrixControl == null)
            {
                InitMatrixItemsControlList();
                if (_matrixControl == null)
                    return;
            }
            var matrixItemsFC = _matrixItemsControlList;
            if (matrixItemsFC != null)
            {
                bool targetFound = false;
                // The previous target is cleared first, so at most one item is highlighted after
                // each move.
                if (_targetItem != null)
                {
                    _targetItem.CanBeAccept = false;
                    _targetItem = null;
                }

                foreach (var control in matrixItemsFC)
                {
                    var parent = ControlFinder.FindParent<ConfigGroupControl>(control);
                    var controlPosition = control.TransformToAncestor(_matrixControl).Transform(new Point(0, 0));
                    var newHasAbonent = control.DataContext as ConfigMatrixItemVM;
                    if (newHasAbonent == null)
                    {
                        // A control without an item view model ends the whole handler, auto-scroll
                        // included.
                        return;
                    }
                    int tag = newHasAbonent.Index;
                    var groupTag = newHasAbonent.IndexGroup;
                    
                    // Items being dragged can never be their own drop target.
                    if (!_selectedItems.Select(i => (index: i.Index, groupIndex: i.IndexGroup)).ToList().Where(i => i.index == tag && i.groupIndex == groupTag).Any())
                    {
                        // Guards against controls whose indexes no longer match Groups after a
                        // rebuild.
                        if (Groups.Count > groupTag && Groups[groupTag].Items.Count > tag)
                        {
                            double maxX = controlPosition.X + itemWidthFull;
                            double maxY = controlPosition.Y + itemHeightFull;
                            // Strict comparisons leave the exact cell edges outside the cell; once
                            // a target is found, all later cells are unhighlighted.
                            if (mousePosition.X > controlPosition.X
                                && mousePosition.X < maxX
                                && mousePosition.Y > controlPosition.Y
                                && mousePosition.Y < maxY
                                && !targetFound)
                            {
                                _targetItem = Groups[groupTag].Items[tag];
                                _targetItem.CanBeAccept = true;

                                targetFound = true;
                            }
                            else
                                Groups[groupTag].Items[tag].CanBeAccept = false;
                        }
                    }
                }
            }

            var svControl = ControlFinder.FindVisualChild<ScrollViewer>(_matrixControl, "ScrollerConfigMatrix");
            double verticalOffset = svControl == null ? 0 : svControl.VerticalOffset;
            double targetHeight = _matrixControl.ActualHeight;

            double toVerticalOffset = 0;
            var dragControl = DragDrop.DefaultDragDropPreviewControl;
            // The preview's height is used when a preview control exists; otherwise the cursor
            // offset serves as the height.
            double height = DragDrop.CursorOffsetY;
            if (dragControl != null)
                height = dragControl.ActualHeight;
            // Scrolls down one row when the bottom of the preview reaches the bottom of the matrix
            // control.
            if (mousePosition.Y + height >= targetHeight)
            {
                toVerticalOffset = verticalOffset + itemHeightFull;
            }
            // Scrolls up one row when the cursor comes within CursorOffsetY of the top; this check
            // runs second, so it wins if both apply.
            if (mousePosition.Y - DragDrop.CursorOffsetY < 0 && svControl != null)
            {
                toVerticalOffset = verticalOffset - itemHeightFull;
            }

            // A computed offset of exactly 0 counts as no scroll. Example: offset 80 and row
            // height 80 scrolling up give 0, so nothing moves.
            if (svControl != null && toVerticalOffset != 0)
            {
                if (DateTime.Now.Subtract(_cursorMoveTime).TotalMilliseconds > 200)
                {
                    _cursorMoveTime = DateTime.Now;
                    // A negative target such as 50 - 80 = -30 is handled by scrolling to the top.
                    if (toVerticalOffset < 0)
                        svControl.ScrollToTop();
                    else
                        svControl.ScrollToVerticalOffset(toVerticalOffset);
                }
            }
        }


        /// <summary>
        /// Raised after SortAndBindEvents has replaced Groups.
        /// </summary>
        public event RecreateGroupListDelegate? RecreateGroupList;
        public delegate void RecreateGroupListDelegate();

        /// <summary>
        /// Raised by UpdateItems when any group's content changed, or groups were added or removed.
        /// </summary>
        public event ChangedGroupListDelegate? ChangedGroupList;
        public delegate void ChangedGroupListDelegate();

        /// <summary>
        /// Raised by UpdateItems once for each group added or deleted.
        /// </summary>
        public event ChangedCountGroupListDelegate? ChangedCountGroupList;
        public delegate void ChangedCountGroupListDelegate(ChangedCountGroupListEventArgs args);

        /// <summary>
        /// Lays out a group collection with MatrixItemSorter, counting the items of that collection
        /// itself rather than of Groups.
        /// </summary>
        private ObservableCollection<ConfigGroupVM> _sort(ObservableCollection<ConfigGroupVM> items, GeometryBaseVM geometry, bool useItemCount = false)
        {
            int countItems = 0;
            if (items != null)
                foreach (var group in items)
                    if (group.Items != null)
                        foreach (var item in group.Items)
                            countItems += 1;
            return MatrixItemSorter.GetSortedGroupMatrix<ConfigGroupVM, ConfigMatrixItemVM>(items, countItems, geometry, OperatorMatrixModeValue.ConfigMode, RowCount, useItemCount);
        }

        /// <summary>
        /// Rebuilds the matrix from a flat placeholder list and merges the result into the existing
        /// Groups by position, so the view keeps its group objects where it can.
        /// </summary>
        public void UpdateItems(List<AbonentPlaceHolder> abonentPlaceHolders)
        {
            // Placeholders of the current selection are kept, so the same placeholders can be
            // selected again after the rebuild.
            List<AbonentPlaceHolder> selectedAbonentPlaceHolders = _selectedItems.Select(si => si.AbonentPlaceHolder).ToList();
            var newItems = BuildMatrix(abonentPlaceHolders);
            newItems = _sort(newItems, currentGeometryMatrix, false);


            // Indexes only; events are attached later to whichever groups end up in Groups.
            SetIndexesAndEvents(newItems, false);

            // Old handlers are removed before Groups changes, and the global handlers are attached
            // again right away.
            UnbindEvents();
            currentGeometryMatrix.Changed += SetHasUnsavedChanges;
            DragDrop.OnPreviewMouseMoveDone += DragDrop_OnPreviewMouseMoved;
            DragDrop.DragDropStarted += DragDrop_DragDropStarted;

            bool groupItemChanged = false;
            List<ConfigGroupVM> groupsToDelete = new List<ConfigGroupVM>();
            List<ConfigGroupVM> groupsToAdd = new List<ConfigGroupVM>();

            for (int i = 0; i < Groups.Count; i++)
            {
                if (i >= newItems.Count) // если в новой матрице меньше строк, то удаляем остаток строк
                {
                    groupsToDelete.Add(this.Groups[i]);
                }
                else
                {
                    // Groups at the same position are updated in place; UpdateData reports whether
                    // anything changed.
                    if (Groups[i].UpdateData(newItems[i]))
                        groupItemChanged = true;
                }
            }

            if (groupsToDelete.Count > 0)
            {
                groupItemChanged = true;
                foreach (var groupOld in groupsToDelete)
                    this.Groups.Remove(groupOld);
            }

            // Deleted groups are announced after they leave Groups and before ChangedGroupList is
            // raised.
            if (groupsToDelete.Count > 0)
            {
                foreach (var groupOld in groupsToDelete)
                {
                    ChangedCountGroupList?.Invoke(new ChangedCountGroupListEventArgs(groupOld, ChangedCountGroupListEventArgs.ChangeType.Deleted));
                }
            }

            // Extra new groups are added to Groups as they are.
            if (this.Groups.Count < newItems.Count)
            {
                groupItemChanged = true;
                int LineFrom = this.Groups.Count;
                int LineTo = newItems.Count;
                for (int i = LineFrom; i < LineTo; i++)
                {
                    var groupNew = newItems[i];
                    this.Groups.Add(groupNew);
                    groupsToAdd.Add(groupNew);
                }
            }


            // Renumbers every group and item and attaches handlers once, after UnbindEvents has
            // cleared the old ones.
            SetIndexesAndEvents(this.Groups);

            if (groupItemChanged)
                ChangedGroupList?.Invoke();
            if (groupsToAdd.Count > 0)
            {
                foreach (var groupNew in groupsToAdd)
                {
                    ChangedCountGroupList?.Invoke(new ChangedCountGroupListEventArgs(groupNew, ChangedCountGroupListEventArgs.ChangeType.Added));
                }
            }
            // Clears selection and highlights; the next loop selects again the items whose
            // placeholder was selected before.
            this.Reset();
            foreach (ConfigGroupVM group in Groups)
            {
                foreach (ConfigMatrixItemVM item in group.Items)
                {
                    item.CanBeAccept = false;

                    // Match is by placeholder, so a placeholder moved into another group keeps its
                    // selection.
                    if (selectedAbonentPlaceHolders.Contains(item.AbonentPlaceHolder))
                    {
                        SelectItem(item, true);
                    }
                }
            }
            // Any rebuild counts as an unsaved change.
            HasUnsavedChanges = true;
        }

    }
}
