/*
 * Drives the operator's abonent matrix. It builds group and item view models from an operator
 * board's placeholders, tracks which items the operator has selected, and turns that selection
 * into connect, disconnect, conference, group, lock and unlock commands sent through the mediator.
 * Item and group events feed the selection handlers, which use AddSelected and RemoveSelected to
 * keep _selectedItems and each item's Selected flag in step, then raise OnSelectedChange so the
 * view re-reads the Can* properties. The State value moves between Default, SelectingMain,
 * CreatingGroup and CreatingConference; the Can* checks depend on it and the multi-step group and
 * conference flows advance it. Two dispatcher timers share one tick handler that calls Reset, so a
 * selection clears itself after the configured timeout.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Store;
using NorraTo.Application.UseCases.Communications.Commands;
using NorraTo.Domain.Models;
using NorraTo.Wpf.Extensions;
using NorraTo.Wpf.ViewModels.ConfigMatrix;
using NorraTo.Wpf.ViewModels.Operator;
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace NorraTo.Wpf.ViewModels
{
    public class OperatorMatrixVM : MatrixBaseVM<OperatorGroupVM, MatrixItemVM>
    {
        private readonly IMediator _mediatr;
        private readonly DomainStore _store;
        private readonly ILogger<OperatorMatrixVM> _logger;
        private readonly ViewModelFactory _vmFactory;

        /// <summary>
        /// Every Reset and Cancel returns here; the multi-step actions leave it only until their
        /// command succeeds or the operator cancels.
        /// </summary>
        private OperatorMatrixState _state = OperatorMatrixState.Default;
        /// <summary>
        /// Keeps items in click order, and that order matters: Connect takes the first two set
        /// items and Disconnect reads the communication of element 0.
        /// </summary>
        private List<MatrixItemVM> _selectedItems = new List<MatrixItemVM>();
        /// <summary>
        /// Idle timeout: ticks into Reset after SelectionTimeout. It is restarted on every
        /// selection click and after most failed actions, and stopped while a command is awaited.
        /// </summary>
        private DispatcherTimer _selectionTimer = new DispatcherTimer();
        /// <summary>
        /// Started only after a successful connect, conference or group command, so the freshly
        /// connected items stay highlighted for ConnectedSelectionTimeout before Reset clears them;
        /// any selection click stops it.
        /// </summary>
        private DispatcherTimer _connectionTimer = new DispatcherTimer();

        public delegate void OnSelectedChangeDelegate();
        /// <summary>
        /// Raised after selection or state changes so listeners can re-evaluate the Can*
        /// properties.
        /// </summary>
        public event OnSelectedChangeDelegate OnSelectedChange;
        
        public delegate void OnOveredChangeDelegate(string info, MessageType messageType = MessageType.Info);
        /// <summary>
        /// Carries hover text for display; an empty string means nothing is hovered or the item has
        /// no connection text.
        /// </summary>
        public event OnOveredChangeDelegate OnOveredChange;

        public delegate void OnSelectedForMonitoringDelegate(AbonentPlaceHolder sender);
        public event OnSelectedForMonitoringDelegate OnSelectedForMonitoring;

        public delegate void ChangedGroupListDelegate();
        /// <summary>
        /// Raised by Sort after Groups has been replaced, so listeners can rebind to the new group
        /// list.
        /// </summary>
        public event ChangedGroupListDelegate RecreateGroupList;

        /// <summary>
        /// Group that receives the next added item; consecutive placeholders with the same nonempty
        /// group name share it.
        /// </summary>
        private OperatorGroupVM _lastGroup;

        private string _name;
        /// <summary>
        /// Item picked while in SelectingMain; ConnectAsGroup reads its abonent id and CanConnect
        /// requires it in CreatingGroup.
        /// </summary>
        private MatrixItemVM _mainAbonent;

        public OperatorMatrixState State
        {
            get => _state;
            set => SetProperty(ref _state, value);
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }
        
        /// <summary>
        /// Flattens all groups into a new collection on every read, in group order then item order.
        /// Adding to the result does not change any group, and each read costs a full walk, so
        /// Search reads it only a few times.
        /// </summary>
        public ObservableCollection<MatrixItemVM> Items
        {
            get
            {
                var result = new ObservableCollection<MatrixItemVM>();
                if (Groups != null)
                {
                    foreach (var group in Groups)
                    {
                        if (group.Items != null)
                        {
                            foreach (var item in group.Items)
                            {
                                result.Add(item);
                            }
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// _operatorBoard is assigned before the placeholder loop because AddItemInGroupList reads
        /// its CanControlBoardEdit for every item.
        /// </summary>
        public OperatorMatrixVM(IMediator mediatr,
            DomainStore store,
            ILogger<OperatorMatrixVM> logger,
            ViewModelFactory vmFactory,
            OperatorBoard operatorBoard)
        {
            _mediatr = mediatr;
            _store = store;
            _logger = logger;
            _vmFactory = vmFactory;
            _operatorBoard = operatorBoard;

            _selectionTimer.Tick += Timer_Tick;
            _selectionTimer.Interval = SystemSettings.SelectionTimeout;

            _connectionTimer.Tick += Timer_Tick;
            _connectionTimer.Interval = SystemSettings.ConnectedSelectionTimeout;

            // A null board leaves the matrix empty and Name unset; a board without a SwitchBoard
            // still sets Name but adds no items.
            if (operatorBoard != null)
            {
                
                if (operatorBoard.SwitchBoard != null)
                {
                    foreach (var ap in operatorBoard.SwitchBoard.AbonentPlaceHolders)
                    {
                        AddItem(ap);
                    }
                }
                Name = operatorBoard.Title;
            }
        }

        /// <summary>
        /// Detaches the timer ticks, group clicks and item hover, selection and connection
        /// handlers, then lets each group and item unbind its own events. After this the timers no
        /// longer reset anything until Tick is reattached, as MatrixRecreate does.
        /// </summary>
        public void UnbindEvents()
        {
            _selectionTimer.Tick -= Timer_Tick;
            _connectionTimer.Tick -= Timer_Tick;

            foreach (var group in Groups)
            {
                group.OnClicked                       -= Group_OnClicked;
                group.UnbindEvents();
                foreach (var item in group.Items)
                {
                    item.OnHoverChanged               -= _item_OnHoverChanged;
                    item.OnSelectedChanged            -= _item_OnSelectedChanged;
                    item.OnConnectedChange            -= _item_OnConnectedChange;
                    item.UnbindEvents();
                }
            }
        }

        public MatrixItemVM AddItem(AbonentPlaceHolder abonentPlaceHolder)
        {
            return AddItemInGroupList(abonentPlaceHolder, _groups);
        }

        /// <summary>
        /// Placeholders without an abonent or group get an empty name and a white brush. A new
        /// group starts whenever the name differs from _lastGroup's, and an empty name always
        /// starts one, so grouping follows runs in input order. Example: names A, A, B, A give
        /// groups A with 2 items, B with 1, A with 1, and three unnamed placeholders give three
        /// one-item groups.
        /// </summary>
        public MatrixItemVM AddItemInGroupList(AbonentPlaceHolder abonentPlaceHolder, ObservableCollection<OperatorGroupVM> groups)
        {
            string groupName = abonentPlaceHolder.Abonent != null && abonentPlaceHolder.Abonent.Group != null ? abonentPlaceHolder.Abonent.Group.Name : "";

            Group group = abonentPlaceHolder.Abonent?.Group;

            SolidColorBrush color = abonentPlaceHolder.Abonent != null && abonentPlaceHolder.Abonent.Group != null 
                ? abonentPlaceHolder.Abonent.Group.Color.ToHexColor().ToBrush() 
                : Brushes.White;

            if (_lastGroup == null || _lastGroup.Name != groupName || string.IsNullOrEmpty(groupName))
            {
                _lastGroup = new OperatorGroupVM(color, groupName, group, new ObservableCollection<MatrixItemVM>());
                _lastGroup.OnClicked += Group_OnClicked;
            }

            // Item size and border margin come from MatrixItemSorter; the margin array is joined
            // into a comma-separated string.
            var item = new MatrixItemVM(_mediatr, abonentPlaceHolder);
            item.WidthItem = MatrixItemSorter.WidthMatrixItem;
            item.HeightItem = MatrixItemSorter.HeightMatrixItem;
            item.CanControlBoardEdit = _operatorBoard.CanControlBoardEdit;
            item.BorderTextMargin = string.Join(",", MatrixItemSorter.MatrixItemBorderNameTextMargin);

            item.OnHoverChanged += _item_OnHoverChanged;
            item.OnSelectedChanged += _item_OnSelectedChanged;
            item.OnConnectedChange += _item_OnConnectedChange;
            item.OnGroupChanged += _item_OnGroupChanged;
            item.OnAddAbonentToMonitoring += Item_OnAddAbonentToMonitoring;

            _lastGroup.Items.Add(item);

            // The group is added to the target list only when it gets its first item, so a reused
            // _lastGroup is never added twice.
            if (_lastGroup.Items.Count == 1)
            {
                groups.Add(_lastGroup);
            }

            return item;
        }

        /// <summary>
        /// Clears _lastGroup first so the first placeholder cannot join a group left over from an
        /// earlier build. Afterwards it points at the last built group, so a later AddItem with the
        /// same group name extends that group.
        /// </summary>
        public ObservableCollection<OperatorGroupVM> BuildMatrix(List<AbonentPlaceHolder> abonents)
        {
            var groups = new ObservableCollection<OperatorGroupVM>();

            _lastGroup = null;
            foreach (var abonentPlaceHolder in abonents)
            {
                AddItemInGroupList(abonentPlaceHolder, groups);
            }
            _lastGroup = groups.Count > 0 ? groups[groups.Count - 1] : null;

            return groups;
        }

        public void MatrixRecreate(OperatorBoard sender, EventArgs args)
        {
            MatrixRecreate(sender);
        }

        /// <summary>
        /// A board whose SwitchBoard is null throws ArgumentException, while a null board returns
        /// without change. The rebuild unbinds all old handlers, reattaches the timer ticks, builds
        /// fresh groups, assigns them to Groups and sorts them with the board's row and column
        /// geometry.
        /// </summary>
        public void MatrixRecreate(OperatorBoard sender)
        {
            if (sender != null && sender.SwitchBoard == null)
            {
                throw new ArgumentException("SwitchBoard");
            }

            // Reached with a null sender only, since the earlier check already threw for a missing
            // SwitchBoard.
            if (sender == null || sender.SwitchBoard == null)
            {
                return;
            }
            Name = sender.Title;

            if (sender.SwitchBoard.AbonentPlaceHolders != null)
            {
                UnbindEvents();
                // UnbindEvents removed both Tick handlers; without reattaching them the selection
                // and connection timeouts would never reset the matrix again.
                _selectionTimer.Tick += Timer_Tick;
                _connectionTimer.Tick += Timer_Tick;
                var newGroups = BuildMatrix(sender.SwitchBoard.AbonentPlaceHolders.ToList());

                Groups = newGroups;

                var geometry = _vmFactory.CreateGeometryMatrixVM(sender.SwitchBoard.RowsCount, sender.SwitchBoard.ColumnsCount, sender.SwitchBoard.AbonentPlaceHolders.Count);
                Sort(geometry, false);
            }
        }

        /// <summary>
        /// Both timers land here, so either timeout ends in the same full Reset, which also stops
        /// both timers.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e) => Reset();

        /// <summary>
        /// Replaces Groups with the sorter's layout in ConnectMode, using the current item count,
        /// geometry and RowCount, then raises RecreateGroupList.
        /// </summary>
        public void Sort(GeometryBaseVM geometry, bool useItemCount)
        {
            Groups = MatrixItemSorter.GetSortedGroupMatrix<OperatorGroupVM, MatrixItemVM>(Groups, Items.Count, geometry, OperatorMatrixModeValue.ConnectMode, RowCount, useItemCount);
            RecreateGroupList?.Invoke();
        }

        /// <summary>
        /// Any selection click first stops the post-connection highlight. In Default, Selected
        /// still holds the state before the click: an unselected item is added and a selected one
        /// removed, then every item's CanBeConnected is set to whether it is selected and some
        /// multi-abonent action is now possible. In SelectingMain, only a click on a selected item
        /// with a set placeholder counts: it becomes main and the state moves to CreatingGroup.
        /// CreatingConference and CreatingGroup ignore clicks, which freezes the selection.
        /// </summary>
        public void _item_OnSelectedChanged(MatrixItemVM sender)
        {
            _connectionTimer.Stop();

            switch (State)
            {
                case OperatorMatrixState.Default:
                    {
                        if (!sender.Selected)
                        {
                            AddSelected(sender);
                        }
                        else
                        {
                            RemoveSelected(sender);
                        }

                        foreach (var group in Groups)
                        {
                            foreach (var item in group.Items)
                            {
                                item.UpdateCanBeConnected(item.Selected && (CanConnect || CanCreateConference || CanCreateGroup));
                            }
                        }

                        OnSelectedChange?.Invoke();
                    }
                    break;
                case OperatorMatrixState.SelectingMain:
                    {
                        if (sender.Selected && sender.AbonentPlaceHolder.IsSetted)
                        {
                            _mainAbonent = sender;
                            _mainAbonent.IsMain = true;
                            State = OperatorMatrixState.CreatingGroup;
                            OnSelectedChange?.Invoke();
                        }
                    }
                    break;
                case OperatorMatrixState.CreatingConference:
                    break;
                default:
                    break;
            }
            // Runs in every state, so even an ignored click postpones the idle Reset.
            _selectionTimer.Restart();
        }

        /// <summary>
        /// A group change on any item rebuilds the whole matrix so grouping and layout follow the
        /// new group; without a board and switchboard it does nothing.
        /// </summary>
        public void _item_OnGroupChanged(Group group)
        {
            if (_operatorBoard == null || _operatorBoard.SwitchBoard == null)
            {
                return;
            }
            
            MatrixRecreate(_operatorBoard);
        }

        /// <summary>
        /// On hover the text is the quoted short name followed by the connection text, with a
        /// connection marker inserted for connected items. Leaving an item, or hovering one whose
        /// connection text is empty, sends an empty string.
        /// </summary>
        void _item_OnHoverChanged(MatrixItemVM sender, bool isOvered)
        {
            if (isOvered)
            {
                if (!string.IsNullOrEmpty(sender.GetConnectionText()))
                {
                    string s = "";
                    if (sender.HasConnected)
                        s = "\"" + sender.ShortName + "\" - СОЕДИНЕНИЕ " + sender.GetConnectionText();
                    else s = "\"" + sender.ShortName + "\" " + sender.GetConnectionText();
                    OnOveredChange?.Invoke(s);
                }
                else
                {
                    OnOveredChange?.Invoke("");
                }
            }
            else
            {
                OnOveredChange?.Invoke("");
            }
        }

        /// <summary>
        /// Toggles a whole group: if any item is unselected, all are selected; otherwise all are
        /// deselected. Because AddSelected and RemoveSelected call Reset when connected items are
        /// involved, the resulting selection can differ from the group's item list.
        /// </summary>
        private void Group_OnClicked(OperatorGroupVM sender)
        {
            var hasNotSelectedItem = sender.Items.Where(i => !i.Selected).Any();

            if (hasNotSelectedItem)
            {
                foreach (var item in sender.Items)
                {
                    AddSelected(item);
                }
            }
            else
            {
                foreach (var item in sender.Items)
                {
                    RemoveSelected(item);
                }
            }
        }

        private void _item_OnConnectedChange()
        {
            OnSelectedChange?.Invoke();
        }

        private void Item_OnAddAbonentToMonitoring(AbonentPlaceHolder abonentPlaceHolder)
        {
            OnSelectedForMonitoring?.Invoke(abonentPlaceHolder);
        }

        #region Actions

        /// <summary>
        /// Counts only selected items whose placeholder is set. Fewer than two, or any already
        /// connected, gives false. Default needs exactly two; CreatingConference needs more than
        /// two; CreatingGroup needs more than two and a main abonent. Example: three free items in
        /// Default give false here, while CanCreateConference and CanCreateGroup give true.
        /// </summary>
        public bool CanConnect
        {
            get
            {
                var items = _selectedItems?.Where(i => i.AbonentPlaceHolder.IsSetted)?.ToList();
                if (items == null || items.Count < 2 || items.Any(o => o.HasConnected))
                {
                    return false;
                }
                
                if (State == OperatorMatrixState.Default && items.Count == 2)
                {
                    return true;
                }
                else if (State == OperatorMatrixState.CreatingConference && items.Count > 2)
                {
                    return true;
                }
                else if (State == OperatorMatrixState.CreatingGroup && items.Count > 2 && _mainAbonent != null)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// True in Default with more than two set, unconnected items; the same rule as
        /// CanCreateGroup, so both actions become available together.
        /// </summary>
        public bool CanCreateConference
        {
            get
            {
                var items = _selectedItems?.Where(i => i.AbonentPlaceHolder.IsSetted)?.ToList();
                if (State == OperatorMatrixState.Default && items != null && items.Count > 2)
                {
                    if (items.All(o => !o.HasConnected))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Counts every selected item, including those whose placeholder is not set.
        /// </summary>
        public bool CanReset => _selectedItems != null && _selectedItems.Count > 0;

        /// <summary>
        /// True in any multi-step state, where Cancel can return to Default.
        /// </summary>
        public bool CanCancel => State != OperatorMatrixState.Default;

        /// <summary>
        /// Needs at least one set item, all of them connected, and an unblocked communication on
        /// the first. The state is not checked, and only the first item's communication is read,
        /// which relies on AddSelected keeping connected selections to a single communication.
        /// </summary>
        public bool CanDisconnect
        {
            get
            {
                var items = _selectedItems?.Where(i => i.AbonentPlaceHolder.IsSetted)?.ToList();
                if (items != null && items.Count > 0)
                {
                    if (items.All(i => i.HasConnected))
                    {
                        var communication = items.FirstOrDefault()?.AbonentPlaceHolder?.Abonent?.Communication;

                        if (communication != null)
                        {
                            return !communication.IsBlocked;
                        }
                    }
                }
                return false;
            }
        }

        public bool CanCreateGroup
        {
            get
            {
                var items = _selectedItems?.Where(i => i.AbonentPlaceHolder.IsSetted)?.ToList();
                if (State == OperatorMatrixState.Default && items != null && items.Count > 2)
                {
                    if (items.All(o => !o.HasConnected))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Like CanDisconnect but limited to Default and at least two connected items; true only
        /// when their communication is not yet blocked.
        /// </summary>
        public bool CanBlock
        {
            get
            {
                var items = _selectedItems?.Where(i => i.AbonentPlaceHolder.IsSetted)?.ToList();
                if (State == OperatorMatrixState.Default && items != null && items.Count >= 2)
                {
                    if (items.All(i => i.HasConnected))
                    {
                        var communication = items.FirstOrDefault()?.AbonentPlaceHolder?.Abonent?.Communication;

                        if (communication != null)
                        {
                            return !communication.IsBlocked;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// The counterpart of CanBlock: same preconditions, true only when the first item's
        /// communication is blocked.
        /// </summary>
        public bool CanUnLock
        {
            get
            {
                var items = _selectedItems?.Where(i => i.AbonentPlaceHolder.IsSetted)?.ToList();
                if (State == OperatorMatrixState.Default && items != null && items.Count >= 2)
                {
                    if (items.All(i => i.HasConnected))
                    {
                        var communication = items.FirstOrDefault()?.AbonentPlaceHolder?.Abonent?.Communication;

                        if (communication != null)
                        {
                            return communication.IsBlocked;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Stops both timers, deselects every selected item, clears the list and the main abonent,
        /// returns to Default and notifies listeners.
        /// </summary>
        public void Reset()
        {
            _selectionTimer.Stop();
            _connectionTimer.Stop();

            if (_selectedItems != null)
            {
                foreach (var item in _selectedItems)
                {
                    item.Selected = false;
                    item.UpdateCanBeConnected(false);
                }
            }
            _selectedItems.Clear();
            // IsMain is cleared only on an unconnected main abonent; the field itself is always
            // dropped.
            if (_mainAbonent != null)
            {
                // флаг главного абонента состоявшейся группы ведёт само соединение
                if (!_mainAbonent.HasConnected)
                    _mainAbonent.IsMain = false;
                _mainAbonent = null;
            }
            State = OperatorMatrixState.Default;
            OnSelectedChange?.Invoke();
        }

        /// <summary>
        /// Unlike Reset, keeps the selection and only leaves the multi-step state, clearing IsMain
        /// unconditionally. It restarts the idle timer so the kept selection still times out.
        /// </summary>
        public void Cancel()
        {
            _selectionTimer.Restart();
            if(_mainAbonent != null)
            {
                _mainAbonent.IsMain = false;
                _mainAbonent = null;
            }
            State = OperatorMatrixState.Default;
            OnSelectedChange?.Invoke();
        }

        /// <summary>
        /// Rechecks CanConnect, then sends the ids of the first two set items in selection order.
        /// On success, items whose placeholder is no longer set are deselected and the connection
        /// timer starts the delayed Reset. A validation failure shows its first error message, a
        /// business failure shows its own message, and anything else is logged and shown as a
        /// generic error; each path restarts the idle timer.
        /// </summary>
        public async Task Connect()
        {
            try
            {
                if (!CanConnect)
                {
                    _selectionTimer.Restart();
                    MessageBox.Show("Соединение абонентов невозможно", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // Stopped so the idle Reset cannot clear the selection while the command is
                // awaited.
                _selectionTimer.Stop();
                var items = _selectedItems?.Where(i => i.AbonentPlaceHolder.IsSetted)?.ToList();

                var command = new Connect2AbonentsCommand { IdAbonent1 = items[0].AbonentPlaceHolder.Abonent.Id, IdAbonent2 = items[1].AbonentPlaceHolder.Abonent.Id };
                await _mediatr.Send(command);
                UpdateSelectedItems();
                _connectionTimer.Start();
            }
            catch (ValidationException exp)
            {
                _selectionTimer.Restart();
                MessageBox.Show(exp.Errors.Select(e => new { e.PropertyName, Message = e.ErrorMessage }).FirstOrDefault().Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (BusinessLogicException exp)
            {
                _selectionTimer.Restart();
                MessageBox.Show(exp.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception exp)
            {
                _selectionTimer.Restart();
                _logger.LogError(exp, "Error create connection command");
                MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Stops the connection timer first so a pending highlight Reset cannot fire during the
        /// command. The communication id comes from element 0 of the selection. On success only the
        /// idle timer is restarted, so the selection stays until it times out.
        /// </summary>
        public async Task Disconnect()
        {
            try
            {
                _connectionTimer.Stop();
                if (!CanDisconnect)
                {
                    _selectionTimer.Restart();
                    MessageBox.Show("Разъединение абонентов невозможно", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                var command = new DisconnectCommand { CommunicationId = _selectedItems[0].AbonentPlaceHolder.Abonent.Communication.Id };
                await _mediatr.Send(command);

                _selectionTimer.Restart();

            }
            catch (ValidationException exp)
            {
                _selectionTimer.Restart();
                MessageBox.Show(exp.Errors.Select(e => new { e.PropertyName, Message = e.ErrorMessage }).FirstOrDefault().Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (BusinessLogicException exp)
            {
                _selectionTimer.Restart();
                MessageBox.Show(exp.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception exp)
            {
                _selectionTimer.Restart();
                _logger.LogError(exp, "Error disconnect command");
                MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Only switches to CreatingConference; the command itself is sent later by
        /// ConnectAsConference. The idle timer restarts even when the check fails.
        /// </summary>
        public void CreateConference()
        {
            _selectionTimer.Restart();
            if (!CanCreateConference)
            {
                MessageBox.Show("Соединение абонентов невозможно", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            State = OperatorMatrixState.CreatingConference;
            OnSelectedChange?.Invoke();
        }

        /// <summary>
        /// Items are collected first because RemoveSelected changes _selectedItems, and changing a
        /// List while enumerating it throws. RemoveSelected calls Reset for a connected item, which
        /// clears the whole selection.
        /// </summary>
        private void UpdateSelectedItems()
        {
            var items = new List<MatrixItemVM>();

            foreach (var item in _selectedItems)
            {
                if (!item.AbonentPlaceHolder.IsSetted)
                {
                    items.Add(item);
                }
            }

            foreach (var item in items)
            {
                RemoveSelected(item);
                item.CanBeConnected = false;
            }
        }

        /// <summary>
        /// Sends every selected item that has an abonent, without the IsSetted filter used
        /// elsewhere. The state drops to Default before the await, and every failure path puts back
        /// CreatingConference so the operator can retry or cancel with the same selection.
        /// </summary>
        public async Task ConnectAsConference()
        {
            try
            {
                _selectionTimer.Stop();
                var abonentIds = _selectedItems.Where(i => i.AbonentPlaceHolder.Abonent != null).Select(i => i.AbonentPlaceHolder.Abonent.Id).ToList();
                var command = new ConnectAsConferenceCommand { AbonentIds = abonentIds };
                State = OperatorMatrixState.Default;
                await _mediatr.Send(command);
                UpdateSelectedItems();
                _connectionTimer.Start();
            }
            catch (ValidationException exp)
            {
                State = OperatorMatrixState.CreatingConference;
                _selectionTimer.Restart();
                MessageBox.Show(exp.Errors.Select(e => new { e.PropertyName, Message = e.ErrorMessage }).FirstOrDefault().Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (BusinessLogicException exp)
            {
                State = OperatorMatrixState.CreatingConference;
                _selectionTimer.Restart();
                MessageBox.Show(exp.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception exp)
            {
                State = OperatorMatrixState.CreatingConference;
                _selectionTimer.Restart();
                _logger.LogError(exp, "Error create conference connection command");
                MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Switches to SelectingMain; the next click on a selected item chooses the main abonent
        /// and moves on to CreatingGroup.
        /// </summary>
        public void CreateGroup()
        {
            _selectionTimer.Restart();
            if (!CanCreateGroup)
            {
                MessageBox.Show("Соединение абонентов невозможно", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            State = OperatorMatrixState.SelectingMain;
            OnSelectedChange?.Invoke();
        }

        /// <summary>
        /// Sends all set, selected abonents plus the main abonent's id; the main item is itself
        /// selected, so its id is also in the list. It reads _mainAbonent, which only the
        /// SelectingMain click sets. Failures restore CreatingGroup so the main choice and
        /// selection are kept for a retry.
        /// </summary>
        public async Task ConnectAsGroup()
        {
            try
            {
                _selectionTimer.Stop();
                var abonentIds = _selectedItems.Where(i => i.AbonentPlaceHolder.IsSetted).Select(i => i.AbonentPlaceHolder.Abonent.Id).ToList();
                string mainAbonentId = _mainAbonent.AbonentPlaceHolder.Abonent.Id;
                
                var command = new ConnectAsGroupWithMainAbonentCommand { AbonentIds = abonentIds, MainAbonentId = mainAbonentId };
                State = OperatorMatrixState.Default;
                await _mediatr.Send(command);
                UpdateSelectedItems();
                _connectionTimer.Start();
            }
            catch (ValidationException exp)
            {
                _selectionTimer.Restart();
                State = OperatorMatrixState.CreatingGroup;
                MessageBox.Show(exp.Errors.Select(e => new { e.PropertyName, Message = e.ErrorMessage }).FirstOrDefault().Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (BusinessLogicException exp)
            {
                _selectionTimer.Restart();
                State = OperatorMatrixState.CreatingGroup;
                MessageBox.Show(exp.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception exp)
            {
                _selectionTimer.Restart();
                State = OperatorMatrixState.CreatingGroup;
                _logger.LogError(exp, "Error create group connection command");
                MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Uses the communication of the first selected item whose abonent has a connection; with
        /// none, the command carries a null id. Timers, state and selection are left unchanged.
        /// </summary>
        public async Task LockConnection()
        {
            try
            {
                var communicationId = _selectedItems.FirstOrDefault(i => i.AbonentPlaceHolder.Abonent.HasConnection)?.AbonentPlaceHolder?.Abonent?.Communication?.Id;
                
                var command = new LockConnectionCommand { CommunicationId = communicationId };
                await _mediatr.Send(command);
            }
            catch (ValidationException exp)
            {
                MessageBox.Show(exp.Errors.Select(e => new { e.PropertyName, Message = e.ErrorMessage }).FirstOrDefault().Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (BusinessLogicException exp)
            {
                MessageBox.Show(exp.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception exp)
            {
                _logger.LogError(exp, "Error lock connection command");
                MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Mirrors LockConnection, sending an unlock command for the same communication lookup.
        /// </summary>
        public async Task UnlockConnection()
        {
            try
            {
                var communicationId = _selectedItems.FirstOrDefault(i => i.AbonentPlaceHolder.Abonent.HasConnection)?.AbonentPlaceHolder?.Abonent?.Communication?.Id;

                var command = new UnlockConnectionCommand { CommunicationId = communicationId };
                await _mediatr.Send(command);
            }
            catch (ValidationException exp)
            {
                MessageBox.Show(exp.Errors.Select(e => new { e.PropertyName, Message = e.ErrorMessage }).FirstOrDefault().Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (BusinessLogicException exp)
            {
                MessageBox.Show(exp.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception exp)
            {
                _logger.LogError(exp, "Error unlock connection command");
                MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// A blank filter clears every mark and returns null, while a real filter returns the match
        /// count, so 0 means searched with no hits. Matching is a lowercase substring test over
        /// group name, name and alias; the filter is trimmed and lowercased first, so "  Ab "
        /// matches "TAB". The group holding the first match is scrolled into view.
        /// </summary>
        public int? Search(string filterText)
        {
            if (string.IsNullOrWhiteSpace(filterText))
            {
                foreach (var item in Items)
                {
                    item.IsNotFound = false;
                }
                return null;
            }

            filterText = filterText.Trim().ToLower();

            bool Contains(string str) => str.ToLower().Contains(filterText);

            var foundItems = Items.Where(i => Contains(i.GroupName) || Contains(i.Name) || Contains(i.Alias)).ToList();
            // Items builds a new collection on each read, but both reads hold the same item
            // objects, so Except still removes the found ones.
            var notFoundItems = Items.Except(foundItems);
            foreach (var item in notFoundItems)
            {
                item.IsNotFound = true;
            }

            foreach (var item in foundItems)
            {
                item.IsNotFound = false;
            }

            if (foundItems.Count > 0)
            {
                Groups.First(g => g.Items.Contains(foundItems.First())).ScrollIntoView();
            }

            return foundItems.Count;
        }
        #endregion

        /// <summary>
        /// Free and connected items are never mixed: if the clicked item or the current selection
        /// is connected, Reset clears everything first. A connected item brings in every item whose
        /// abonent shares its communication. Example: A is selected and free; clicking B, connected
        /// to C, resets and leaves B and C selected.
        /// </summary>
        private void AddSelected(MatrixItemVM sender)
        {
            var hasConnected = _selectedItems.Where(i => i.HasConnected).Any();
            if (sender.HasConnected || hasConnected)
            {
                Reset();
            }

            if (sender.HasConnected)
            {
                var abonents = sender.AbonentPlaceHolder.Abonent.Communication.Abonents;
                var communication = sender.AbonentPlaceHolder.Abonent.Communication;

                foreach (var group in Groups)
                {
                    foreach (var item in group.Items)
                    {
                        var abonent = item.AbonentPlaceHolder.Abonent;
                        
                        if (abonent != null)
                        {
                            if (abonent.HasConnection)
                            {
                                // Matches items by comparing Communication with ==, so only items
                                // holding that same communication are pulled in.
                                if (abonent.Communication == communication)
                                {
                                    item.Selected = true;
                                    if (!_selectedItems.Contains(item))
                                    {
                                        _selectedItems.Add(item);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            sender.Selected = true;
            if (!_selectedItems.Contains(sender))
            {
                _selectedItems.Add(sender);
            }
        }

        /// <summary>
        /// Connected items are selected as a whole communication, so deselecting any one of them
        /// resets the entire selection rather than leaving part of the communication selected.
        /// </summary>
        private void RemoveSelected(MatrixItemVM sender)
        {
            if (sender.HasConnected)
            {
                Reset();
                return;
            }
            sender.Selected = false;
            if (_selectedItems.Contains(sender))
            {
                _selectedItems.Remove(sender);
            }
        }
    }
}
