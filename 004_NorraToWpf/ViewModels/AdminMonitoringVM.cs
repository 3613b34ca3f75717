/*
 * The admin monitoring board: it keeps groups of cells built by AdminMonitoringGroupsRebuilder,
 * tracks one selected cell, and places abonents or devices into that cell. For an abonent, the
 * placement first passes a replace confirmation and a duplicate check, then moves the Changed
 * subscription to the new abonent. The rebuilder then rebuilds the groups, the layout is
 * recalculated from the last panel size, and the selection is cleared. Changed events re-place
 * cells whose abonent has moved to another group. Close resets abonent modes once until Show is
 * called again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NorraTo.Domain.Models;
using NorraTo.Wpf.Extensions;

namespace NorraTo.Wpf.ViewModels
{
    public class AdminMonitoringVM : ViewModelBase
    {
        private MonitoringGeometryVM actualGeometry;
        /// <summary>
        /// Called after every SetSelected with whether a cell is now selected.
        /// </summary>
        protected Action<bool> _selectedChanged;
        private double? _panelWidth;
        private double? _panelHeight;
        private ScrollBarVisibility _scrollBarVisibility;
        private ObservableCollection<AdminMonitoringGroupVM> _actualGroups;
        private MonitoringItemBaseVM _selectedItem;
        private bool _isHidden;

        public ICommand SetSelectedComand { get; set; }
        public ICommand SetEmptyCommand { get; set; }

        /// <summary>
        /// Created on first use, then shared by every layout and rebuild call.
        /// </summary>
        protected MonitoringGeometryVM ActualGeometry => actualGeometry ?? (actualGeometry = new MonitoringGeometryVM(1, 4, 4));

        protected AdminMonitoringGroupsRebuilder DataRebuilder { get; }

        protected OperatorBoard OperatorBoard { get; }

        public ScrollBarVisibility ScrollBarVisibility
        {
            get
            {
                return _scrollBarVisibility;
            }
            set
            {
                if (SetProperty(ref _scrollBarVisibility, value))
                    OnPropertyChanged(nameof(ScrollBarVisibility));
            }
        }

        public ObservableCollection<AdminMonitoringGroupVM> ActualGroups
        {
            get
            {
                return _actualGroups;
            }
            set
            {
                if (SetProperty(ref _actualGroups, value))
                    OnPropertyChanged(nameof(ActualGroups));
            }
        }

        public MonitoringItemBaseVM SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                SetProperty(ref _selectedItem, value);
            }
        }

        public AdminMonitoringVM(AdminMonitoringGroupsRebuilder dataRebuilder, Action<bool> selectedChanged = null)
        {
            DataRebuilder = dataRebuilder;

            SetSelectedComand = new DelegateCommand((obj) => SetSelected((MonitoringItemBaseVM)obj));

            // Assigns SelectedItem directly, without SetSelected, so IsSelected is not set. It
            // then clears the cell by attaching null, which passes both checks in
            // AttachItemToAbonent.
            SetEmptyCommand = new DelegateCommand(async (obj) =>
            {
                SelectedItem = (MonitoringItemBaseVM)obj;
                try
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    await AttachItemToAbonent(null);
                }
                catch (FluentValidation.ValidationException ex)
                {
                    MessageBox.Show(ex.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                catch (Application.Exceptions.BusinessLogicException ex)
                {
                    MessageBox.Show(ex.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                catch (Exception)
                {
                    MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                }
            });

            _selectedChanged = selectedChanged;

            // The board starts as empty groups sized by the geometry's item count.
            ActualGroups = new ObservableCollection<AdminMonitoringGroupVM>(DataRebuilder.GetEmptyGroups(ActualGeometry.CountItem));
        }

        public void ReCalculate(double panelWidth, double panelHeight)
        {
            // Stored so that the parameterless ReCalculate can repeat the layout after a rebuild.
            _panelHeight = panelHeight;
            _panelWidth = panelWidth;

            // When there are more items than visible cells, the vertical scrollbar width is
            // reserved. For example, if a panel 800 wide had 4 columns and no scrollbar, each item
            // would be 200 wide.
            panelWidth = ActualGeometry.CountItem > ActualGeometry.CountColumn * ActualGeometry.CountRow
                ? panelWidth - SystemParameters.VerticalScrollBarWidth
                : panelWidth;

            var itemHeight = panelHeight / ActualGeometry.CountRow;
            var itemWidth = panelWidth / ActualGeometry.CountColumn;

            foreach (var group in ActualGroups)
            {
                group.Height = itemHeight;
                // A group spans as many cell widths as it has items, so a 3-item group in that
                // example would be 600 wide.
                group.Width = group.Items.Count * itemWidth;
            }

            ScrollBarVisibility = ActualGeometry.CountItem > ActualGeometry.CountColumn * ActualGeometry.CountRow
                ? ScrollBarVisibility.Auto
                : ScrollBarVisibility.Disabled;
        }

        /// <summary>
        /// Returns true only when the change was applied. SelectedItem must already be set, because
        /// AlertIfNotEmpty calls into it.
        /// </summary>
        public async Task<bool> AttachItemToAbonent(Abonent abonent)
        {
            if (AlertIfNotEmpty(abonent) && IfNotExists(abonent))
            {
                // DeAttachFromEvent
                if (SelectedItem is AdminAbonentMonitoringItemVM)
                {
                    // Moves the Changed subscription from the abonent leaving the cell to the one
                    // arriving, so that only placed abonents trigger group moves.
                    if (((AdminAbonentMonitoringItemVM)SelectedItem)?.DomainObject != null)
                        ((AdminAbonentMonitoringItemVM)SelectedItem).DomainObject.Changed.Event -= Changed_Event;
                }
                if (abonent != null)
                    abonent.Changed.Event += Changed_Event;

                await DataRebuilder.AppendAbonentToItem(ActualGroups, SelectedItem, abonent, ActualGeometry, true);
                ReCalculate();
                SetSelected(null);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Short-circuits: the question is asked only when the cell holds a different abonent and
        /// the new one is not null. Answering No cancels the change.
        /// </summary>
        private bool AlertIfNotEmpty(Abonent abonent)
        {
            return (SelectedItem.IsEmpty()
                || abonent == null
                || SelectedItem.IsEqualDomainObject(abonent)
                || (MessageBox.Show("Вы действительно хотите заменить абонента?", SystemSettings.AppName, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes));
        }

        /// <summary>
        /// Null is always allowed. Any occupied cell holding the same instance blocks the change,
        /// including the selected cell itself, so re-attaching an abonent to its own cell shows the
        /// warning and returns false.
        /// </summary>
        private bool IfNotExists(Abonent abonent)
        {
            if (abonent == null)
                return true;

            if (ActualGroups
                .SelectMany(gr => gr.Items)
                .FirstOrDefault(item => !item.IsEmpty() && item.IsEqualDomainObject(abonent)) != null)
            {
                MessageBox.Show("Повторное взятие абонента на контроль запрещено", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            return true;
        }

        public void AttachItemToDevice(Device device)
        {
            // Unlike the abonent path, this runs without confirmation or duplicate checks and
            // subscribes to no events.
            DataRebuilder.AppendDeviceToItem(ActualGroups, SelectedItem, device, ActualGeometry, true);
            ReCalculate();
            SetSelected(null);
        }

        public async Task Close(bool isDeAttachAllEvents = false)
        {
            // _isHidden makes repeated Close calls skip the mode reset until Show clears it.
            if (!_isHidden)
            {
                await DataRebuilder.ResetModesForAbonents(ActualGroups);

                if (isDeAttachAllEvents)
                {
                    // Detaches every cell's domain event handlers when asked.
                    foreach (var group in ActualGroups)
                        group.Remove();
                }
            }

            _isHidden = true;
        }

        public void Show()
        {
            _isHidden = false;
        }

        /// <summary>
        /// Selects only cells showing this abonent whose stored GroupId differs from its current
        /// group, and lets the rebuilder re-place them. ToList materialises the matches first,
        /// because rebuilding changes the collections being searched.
        /// </summary>
        private async void Changed_Event(Abonent sender, EventArgs args)
        {
            var items = ActualGroups
                    .SelectMany(gr => gr.Items)
                    .OfType<AdminAbonentMonitoringItemVM>()
                    .Where(item => item.DomainObject == sender && item.GroupId != sender.Group?.Id)
                    .ToList();

            foreach (var item in items)
            {
                await DataRebuilder.AppendAbonentToItem(ActualGroups, item, sender, ActualGeometry, true);
            }

            ReCalculate();
        }

        public void SetSelected(MonitoringItemBaseVM selected)
        {
            if (SelectedItem != null)
                SelectedItem.IsSelected = false;

            // Choosing the already selected cell deselects it; for example, clicking cell A twice
            // leaves nothing selected.
            SelectedItem = (selected == SelectedItem) ? null : selected;

            if (SelectedItem != null)
                SelectedItem.IsSelected = true;

            _selectedChanged?.Invoke(SelectedItem != null);
        }

        private void ReCalculate()
        {
            // Does nothing until a panel size has been passed to the public overload.
            if (_panelHeight.HasValue && _panelWidth.HasValue)
                ReCalculate(_panelWidth.Value, _panelHeight.Value);
        }
    }
}
