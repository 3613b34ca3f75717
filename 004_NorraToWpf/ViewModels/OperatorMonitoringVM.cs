/*
 * Builds and drives the operator's monitoring panel. The constructor creates one cell per geometry
 * item, fills the cells by position from the control board's abonent id list (looking each id up
 * in the domain store), and hands that single flat group to the rebuilder, which splits it into
 * connected groups. Adding an abonent targets the selected cell or the first empty one, asks
 * before replacing an occupied cell, refuses an abonent already on the panel, and then lets the
 * rebuilder attach it and resizes the cells. Mutating calls run through ExecuteCommand, which
 * shows a wait cursor and turns exceptions into message boxes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Store;
using NorraTo.Domain.Models;
using NorraTo.Wpf.Controls;
using NorraTo.Wpf.Extensions;

namespace NorraTo.Wpf.ViewModels
{
    /// <summary>
    /// Панель контроля оператора: абоненты, взятые на контроль, по ячейкам геометрии поля контроля.
    /// </summary>
    public class OperatorMonitoringVM : ViewModelBase
    {
        /// <summary>
        /// Имя элемента окна, в котором размещена панель контроля
        /// </summary>
        public const string PanelName = "MonitoringPanel";

        private readonly IMediator _mediatr;
        private readonly DomainStore _store;
        private readonly ILogger<OperatorMonitoringVM> _logger;
        /// <summary>
        /// Replaced as a whole collection whenever the rebuilder produces new groups, so bindings
        /// see a property change rather than item edits.
        /// </summary>
        private ObservableCollection<OperatorMonitoringGroupVM> _actualGroups;
        /// <summary>
        /// Target cell for AddAbonent and SetEmptyCommand. SetSelected keeps the cell's IsSelected
        /// flag in step with this field.
        /// </summary>
        private OperatorMonitoringItemVM _selectedItem;
        private ScrollBarVisibility _scrollBarVisibility;
        private string _title;

        public ICommand SetSelectedCommand { get; set; }
        public ICommand SetEmptyCommand { get; set; }

        protected OperatorMonitoringGroupsRebuilder DataRebuilder { get; }

        /// <summary>
        /// Set in the constructor and replaced by ChangeGeometry. CountItem, CountRow and
        /// CountColumn drive both the cell count and the sizing in ReCalculate.
        /// </summary>
        public MonitoringGeometryVM ActualGeometry { get; private set; }

        public ObservableCollection<OperatorMonitoringGroupVM> ActualGroups
        {
            get => _actualGroups;
            set => SetProperty(ref _actualGroups, value);
        }

        public OperatorMonitoringItemVM SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        public ScrollBarVisibility ScrollBarVisibility
        {
            get => _scrollBarVisibility;
            set => SetProperty(ref _scrollBarVisibility, value);
        }

        /// <summary>
        /// Название поля контроля
        /// </summary>
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public OperatorMonitoringVM(IMediator mediatr, DomainStore store, ILogger<OperatorMonitoringVM> logger, OperatorMonitoringGroupsRebuilder dataRebuilder, OperatorBoard operatorBoard)
        {
            _mediatr = mediatr;
            _store = store;
            _logger = logger;
            DataRebuilder = dataRebuilder;

            SetSelectedCommand = new DelegateCommand(obj => SetSelected((OperatorMonitoringItemVM)obj));
            // Sets SelectedItem directly rather than through SetSelected, then attaches null,
            // which empties the cell. A null abonent passes both the confirmation and the
            // duplicate checks, so no dialog is shown.
            SetEmptyCommand = new DelegateCommand(async obj =>
            {
                SelectedItem = (OperatorMonitoringItemVM)obj;
                await ExecuteCommand(() => AttachItemToAbonent(null));
            });

            var controlBoard = operatorBoard.ControlBoard;
            ActualGeometry = new MonitoringGeometryVM(controlBoard);
            Title = controlBoard.Title;

            var items = new List<OperatorMonitoringItemVM>();
            // Cells beyond the stored id list stay empty. For example, CountItem 6 with 4 ids
            // leaves cells 4 and 5 empty. A null or empty id, or an id not found in the store,
            // also yields an empty cell.
            for (int i = 0; i < ActualGeometry.CountItem; i++)
            {
                var abonentId = i < controlBoard.VuAbonents.Count ? controlBoard.VuAbonents[i] : null;
                var item = new OperatorMonitoringItemVM(_mediatr, _logger);
                item.SetDomainObject(string.IsNullOrEmpty(abonentId) ? null : _store.Abonents.FirstOrDefault(a => a.Id == abonentId));
                items.Add(item);
            }

            // All cells start in one ungrouped group. BuildConnectedGroups turns it into the
            // groups the panel displays.
            ActualGroups = DataRebuilder.BuildConnectedGroups(
                new ObservableCollection<OperatorMonitoringGroupVM> { OperatorMonitoringGroupVM.CreateForGroupWithItems(null, items) },
                ActualGeometry);
        }

        /// <summary>
        /// Абоненты панели по ячейкам (пустая ячейка - пустая строка), для сохранения поля
        /// </summary>
        public List<string> GetAbonentIds()
        {
            // Walks groups and then their items, so the result follows the same cell order the
            // constructor reads from VuAbonents.
            return ActualGroups.SelectMany(gr => gr.Items).Select(item => item.DomainObject?.Id ?? "").ToList();
        }

        /// <summary>
        /// Берёт абонента на контроль: в выбранную ячейку, а если её нет - в первую свободную
        /// </summary>
        public async Task AddAbonent(Abonent abonent)
        {
            // Without a selection, falls back to the first empty cell. If every cell is occupied,
            // the user is told to pick a cell and nothing is attached.
            if (SelectedItem == null)
            {
                SelectedItem = ActualGroups.SelectMany(gr => gr.Items).FirstOrDefault(item => item.IsEmpty());
                if (SelectedItem == null)
                {
                    MessageBox.Show("На панели контроля нет свободных ячеек. Выберите ячейку для замены абонента.", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }

            await ExecuteCommand(() => AttachItemToAbonent(abonent));
        }

        /// <summary>
        /// Checks run in order: replacement confirmation first, then the duplicate check. On
        /// success the cell is attached, cells are resized, and the selection is cleared, because
        /// SetSelected(null) always leaves SelectedItem null. The bool result is dropped when
        /// called through ExecuteCommand.
        /// </summary>
        public async Task<bool> AttachItemToAbonent(Abonent abonent)
        {
            if (AlertIfNotEmpty(abonent) && IfNotExists(abonent))
            {
                await DataRebuilder.AppendAbonentToItem(ActualGroups, SelectedItem, abonent, ActualGeometry, true);
                ReCalculate();
                SetSelected(null);

                return true;
            }

            return false;
        }

        private bool AlertIfNotEmpty(Abonent abonent)
        {
            // Short-circuit order means the Yes/No dialog appears only when the cell holds a
            // different abonent and a non-null abonent is being placed.
            return (SelectedItem.IsEmpty()
                || abonent == null
                || SelectedItem.IsEqualDomainObject(abonent)
                || (MessageBox.Show("Вы действительно хотите заменить абонента?", SystemSettings.AppName, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes));
        }

        private bool IfNotExists(Abonent abonent)
        {
            if (abonent == null)
                return true;

            // Scans every non-empty cell, the selected one included. Choosing the cell that
            // already holds this abonent therefore also ends here with the warning.
            if (ActualGroups
                .SelectMany(gr => gr.Items)
                .FirstOrDefault(item => !item.IsEmpty() && item.IsEqualDomainObject(abonent)) != null)
            {
                MessageBox.Show("Повторное взятие абонента на контроль запрещено", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Приводит панель к новой геометрии (режим конфигурации)
        /// </summary>
        public async Task ChangeGeometry(MonitoringGeometryVM geometry)
        {
            // The geometry is switched before consistency is checked. Because ExecuteCommand
            // swallows and reports errors, the rebuild and resize below still run if that check
            // fails.
            ActualGeometry = geometry;
            await ExecuteCommand(() => DataRebuilder.DataConsistentForGeometry(ActualGroups, ActualGeometry));
            ActualGroups = DataRebuilder.BuildConnectedGroups(ActualGroups, ActualGeometry);
            ReCalculate();
        }

        /// <summary>
        /// Закрытие панели: сброс режимов работы оператора и тестовых режимов абонентов панели
        /// </summary>
        public async Task ClosePanel()
        {
            // Modes are reset while the groups are still attached; only afterwards is each group
            // removed.
            await DataRebuilder.ResetModesForAbonents(ActualGroups);

            foreach (var group in ActualGroups)
                group.Remove();
        }

        public void SetSelected(OperatorMonitoringItemVM selected)
        {
            if (SelectedItem != null)
                SelectedItem.IsSelected = false;

            // Passing the currently selected cell toggles the selection off; passing null always
            // clears it.
            SelectedItem = (selected == SelectedItem) ? null : selected;

            if (SelectedItem != null)
                SelectedItem.IsSelected = true;
        }

        /// <summary>
        /// Пересчёт размеров ячеек по размеру панели в окне
        /// </summary>
        public void ReCalculate()
        {
            // Looks for the element named PanelName inside any open OperatorWindow. It returns
            // quietly if no window is open or the panel has no size yet. UpdateLayout forces a
            // layout pass so ActualWidth and ActualHeight are current.
            var panel = System.Windows.Application.Current.Windows.OfType<OperatorWindow>()
                .Select(w => ControlFinder.FindVisualChild<FrameworkElement>(w, PanelName))
                .FirstOrDefault(p => p != null);

            if (panel == null)
                return;

            panel.UpdateLayout();
            if (panel.ActualWidth == 0 || panel.ActualHeight == 0)
                return;

            // More items than rows × columns means a vertical scroll bar will appear, so its width
            // is taken off. Example: 2 rows, 3 columns, 8 items on a 600×400 panel gives a height
            // of 200 per cell and a width of (600 − bar width) / 3 per cell.
            var panelWidth = ActualGeometry.CountItem > ActualGeometry.CountColumn * ActualGeometry.CountRow
                ? panel.ActualWidth - SystemParameters.VerticalScrollBarWidth
                : panel.ActualWidth;

            var itemHeight = panel.ActualHeight / ActualGeometry.CountRow;
            var itemWidth = panelWidth / ActualGeometry.CountColumn;

            foreach (var group in ActualGroups)
            {
                group.Height = itemHeight;
                // A group spans as many columns as it has items, so a two-cell group is twice as
                // wide as a single cell.
                group.Width = group.Items.Count * itemWidth;
            }

            ScrollBarVisibility = ActualGeometry.CountItem > ActualGeometry.CountColumn * ActualGeometry.CountRow
                ? ScrollBarVisibility.Auto
                : ScrollBarVisibility.Disabled;
        }

        /// <summary>
        /// Validation and business errors show their own message; anything else is logged and shown
        /// as a generic error. The cursor is restored in every case.
        /// </summary>
        private async Task ExecuteCommand(Func<Task> action)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                await action();
            }
            catch (ValidationException ex)
            {
                MessageBox.Show(ex.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (BusinessLogicException ex)
            {
                MessageBox.Show(ex.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error at monitoring panel command");
                MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
    }
}
