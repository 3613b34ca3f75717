/*
 * Builds every model of the operator window from one OperatorBoard. These are a geometry for the
 * switch board and one for the control board, the operator matrix, the config matrix, the
 * monitoring panel, the emergency call model and two command models. In connect mode it follows
 * the board's Changed event and rebuilds the matrix and monitoring panel. In config mode it reacts
 * to geometry edits, marks unsaved changes and saves through UpdateBoardCommand or
 * CreateBoardCommand. Events from ConfigCommandModel are routed to handlers here. UnBindEvents
 * must be called when the window closes to detach every subscription made in the constructor.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Store;
using NorraTo.Application.UseCases.Boards.Commands;
using NorraTo.Domain.Models;
using NorraTo.Wpf.ViewModels.ConfigMatrix;
using NorraTo.Wpf.ViewModels.Operator.OperatorMonitoring;

namespace NorraTo.Wpf.ViewModels
{
    /// <summary>
    /// Модель окна оператора: матрица оператора и панель контроля в режиме соединений,
    /// редактор поля (матрица конфигурации, геометрия, сохранение) в режиме конфигурации.
    /// </summary>
    public class OperatorMatrixManager : ViewModelBase
    {
        private readonly IMediator _mediatr;
        private readonly DomainStore _store;
        private readonly ILogger<OperatorMatrixManager> _logger;
        private readonly ViewModelFactory _vmFactory;
        private readonly OperatorBoard _operatorBoard;
        /// <summary>
        /// True when the window is opened only to configure the board: it starts in ConfigMode,
        /// does not follow board changes, and leaving config mode goes through
        /// CommandModel.ChangeMode.
        /// </summary>
        private readonly bool _openOnlyConfig;
        /// <summary>
        /// Taken once in the constructor; a later change of Users.Current is not followed.
        /// </summary>
        private readonly User _currentUser;

        private GeometryMatrixVM _geometryMatrix;
        /// <summary>
        /// Replaced with a new instance whenever the board changes, unlike _geometryMatrix, which
        /// is updated in place.
        /// </summary>
        private GeometryMonitoringVM _geometryMonitoring;
        private OperatorMatrixModeValue _matrixMode;
        private MonitoringPanelModeValue _monitoringPanelMode;
        private bool _isCommutationPanelEnabled;
        private bool _isControlPanelEnabled;
        private OperatorMonitoringVM _operatorMonitoringViewModel;

        public delegate void OnChangeUserDelegate(string oldLogin, string oldPwd);
        public event OnChangeUserDelegate OnChangeUser;

        public CommandVM CommandModel { get; }

        public ConfigCommandVM ConfigCommandModel { get; }

        public ConfigMatrixVM ConfigMatrixModel { get; }

        public OperatorMatrixVM MatrixModel { get; }

        public EmergencyCallVM EmergencyCallModel { get; }

        public OperatorMonitoringVM OperatorMonitoringViewModel
        {
            get => _operatorMonitoringViewModel;
            private set => SetProperty(ref _operatorMonitoringViewModel, value);
        }

        public OperatorMatrixModeValue MatrixMode
        {
            get => _matrixMode;
            set => SetProperty(ref _matrixMode, value);
        }

        public MonitoringPanelModeValue MonitoringPanelMode
        {
            get => _monitoringPanelMode;
            set => SetProperty(ref _monitoringPanelMode, value);
        }

        public bool IsCommutationPanelEnabled
        {
            get => _isCommutationPanelEnabled;
            set => SetProperty(ref _isCommutationPanelEnabled, value);
        }

        public bool IsControlPanelEnabled
        {
            get => _isControlPanelEnabled;
            set => SetProperty(ref _isControlPanelEnabled, value);
        }

        public bool IsOperatorBoardSet => _operatorBoard != null;

        /// <summary>
        /// Reads the store state on every access and raises no change notification of its own.
        /// </summary>
        public bool StoreStateIsNotInited => _store.State.GetState() == StoreState.StateEnum.NotInited;

        public PushToTalkSourceValue PushToTalkSource { get; set; } = PushToTalkSourceValue.None;

        public OperatorMatrixManager(IMediator mediatr, DomainStore store, ILogger<OperatorMatrixManager> logger, ViewModelFactory vmFactory, OperatorBoard operatorBoard, bool openOnlyConfig)
        {
            _mediatr = mediatr;
            _store = store;
            _logger = logger;
            _vmFactory = vmFactory;
            _operatorBoard = operatorBoard;
            _openOnlyConfig = openOnlyConfig;
            _currentUser = _store.Users.Current;

            var switchBoard = operatorBoard.SwitchBoard;
            // Switch-board geometry comes from the board's rows, columns and number of subscriber
            // placeholders.
            _geometryMatrix = _vmFactory.CreateGeometryMatrixVM(switchBoard.RowsCount, switchBoard.ColumnsCount, switchBoard.AbonentPlaceHolders.Count);
            _geometryMatrix.Changed += GeometryMatrix_Changed;
            _geometryMonitoring = CreateGeometryMonitoring(operatorBoard.ControlBoard);
            _geometryMonitoring.Changed += GeometryMonitoring_Changed;

            MatrixModel = _vmFactory.CreateOperatorMatrixVM(operatorBoard);
            MatrixModel.OnSelectedForMonitoring += MatrixModel_OnSelectedForMonitoring;
            MatrixModel.RowCount = 2;

            ConfigMatrixModel = _vmFactory.CreateConfigMatrixVM(operatorBoard, _geometryMatrix);
            ConfigMatrixModel.RowCount = 2;

            OperatorMonitoringViewModel = _vmFactory.CreateOperatorMonitoringVM(operatorBoard);
            EmergencyCallModel = _vmFactory.CreateEmergencyCallVM();

            CommandModel = _vmFactory.CreateCommandVM(MatrixModel);
            // Must be reassigned whenever OperatorMonitoringViewModel is replaced, as
            // OperatorBoard_Changed does.
            CommandModel.MonitoringModel = OperatorMonitoringViewModel;

            ConfigCommandModel = new ConfigCommandVM();
            // Has to run after ConfigCommandModel and _geometryMonitoring exist, because it writes
            // the first and reads the second.
            SetBoardFlags(operatorBoard);
            ConfigCommandModel.OnSave += ConfigCommandModel_OnSave;
            ConfigCommandModel.OnSaveAs += ConfigCommandModel_OnSaveAs;
            ConfigCommandModel.OnCancel += ConfigCommandModel_OnCancel;
            // Subscribed as a method group directly, so UnBindEvents has to remove the same
            // ConfigMatrixModel.Reset.
            ConfigCommandModel.OnReset += ConfigMatrixModel.Reset;
            ConfigCommandModel.OnEditMatrixGeometry += ConfigCommandModel_OnEditMatrixGeometry;
            ConfigCommandModel.OnEditMonitoringGeometry += ConfigCommandModel_OnEditMonitoringGeometry;
            // All three panel events share one handler, which rereads the flags from
            // ConfigCommandModel.
            ConfigCommandModel.OnCommutationPanelEnabledChanged += ConfigCommandModel_OnPanelsChanged;
            ConfigCommandModel.OnControlPanelEnabledChanged += ConfigCommandModel_OnPanelsChanged;
            ConfigCommandModel.OnCanControlPanelEditChanged += ConfigCommandModel_OnPanelsChanged;

            MatrixMode = openOnlyConfig ? OperatorMatrixModeValue.ConfigMode : OperatorMatrixModeValue.ConnectMode;

            if (!openOnlyConfig)
            {
                // Only a window that also works in connect mode follows board changes.
                operatorBoard.Changed.Event += OperatorBoard_Changed;
            }

            if (_currentUser != null)
            {
                _currentUser.Changed.Event += CurrentUser_Changed;
            }
        }

        private static GeometryMonitoringVM CreateGeometryMonitoring(ControlBoard controlBoard)
        {
            // Only ControlBoardMode.Extended turns on the extended flag; every other mode is
            // passed as false.
            return new GeometryMonitoringVM(controlBoard.RowsCount, controlBoard.ColumnsCount, controlBoard.TotalElementsCount, controlBoard.Title, controlBoard.Mode == ControlBoardMode.Extended);
        }

        private void SetBoardFlags(OperatorBoard operatorBoard)
        {
            IsCommutationPanelEnabled = operatorBoard.EnableSwitchBoard;
            IsControlPanelEnabled = operatorBoard.EnableControlBoard;
            // Taken from the geometry, which was built from the board's ControlBoardMode.
            MonitoringPanelMode = _geometryMonitoring.MonitoringPanelMode;

            ConfigCommandModel.IsCommutationPanelEnabled = IsCommutationPanelEnabled;
            ConfigCommandModel.IsControlPanelEnabled = IsControlPanelEnabled;
            ConfigCommandModel.CanControlPanelEdit = operatorBoard.CanControlBoardEdit;
        }

        /// <summary>
        /// Раскладка матриц по геометрии поля и размерам окна
        /// </summary>
        public void SortMatrixByGeometryMatrix(bool useItemCount)
        {
            // Only the matrix of the current mode is laid out; the monitoring panel is
            // recalculated in both modes.
            if (MatrixMode == OperatorMatrixModeValue.ConfigMode)
            {
                ConfigMatrixModel.SortAndBindEvents(_geometryMatrix, useItemCount);
            }
            else
            {
                MatrixModel.Sort(_geometryMatrix, useItemCount);
            }

            OperatorMonitoringViewModel.ReCalculate();
        }

        /// <summary>
        /// Поле изменено (в том числе после сохранения в режиме конфигурации): матрица и панель контроля следуют за ним
        /// </summary>
        private void OperatorBoard_Changed(OperatorBoard sender, EventArgs args)
        {
            // Updating in place keeps GeometryMatrix_Changed attached, while the monitoring
            // geometry below is a new object, so the handler is moved from the old instance to the
            // new one.
            _geometryMatrix.Update(sender.SwitchBoard.RowsCount, sender.SwitchBoard.ColumnsCount, sender.SwitchBoard.AbonentPlaceHolders.Count);
            MatrixModel.MatrixRecreate(sender);

            _geometryMonitoring.Changed -= GeometryMonitoring_Changed;
            _geometryMonitoring = CreateGeometryMonitoring(sender.ControlBoard);
            _geometryMonitoring.Changed += GeometryMonitoring_Changed;

            // Each group of the old panel gets Remove before the panel is replaced.
            foreach (var group in OperatorMonitoringViewModel.ActualGroups)
                group.Remove();
            OperatorMonitoringViewModel = _vmFactory.CreateOperatorMonitoringVM(sender);
            CommandModel.MonitoringModel = OperatorMonitoringViewModel;

            SetBoardFlags(sender);
            OperatorMonitoringViewModel.ReCalculate();
        }

        private async void MatrixModel_OnSelectedForMonitoring(AbonentPlaceHolder sender)
        {
            // Nothing is added while the control panel is off or when the clicked placeholder
            // holds no subscriber.
            if (!IsControlPanelEnabled || !sender.IsSetted)
            {
                return;
            }

            await OperatorMonitoringViewModel.AddAbonent(sender.Abonent);
        }

        /// <summary>
        /// Смена роли текущего пользователя: окно отправляет его на повторный вход
        /// </summary>
        private void CurrentUser_Changed(User sender, EventArgs args)
        {
            // A role change that keeps the user an administrator is ignored; otherwise the old
            // login and password go to subscribers of OnChangeUser.
            if (sender.Role != UserRole.Admin)
            {
                OnChangeUser?.Invoke(sender.Login, sender.Password);
            }
        }

        #region Config

        private void GeometryMatrix_Changed()
        {
            // Matrix-geometry edits re-lay out only the config matrix, counting items, and do
            // nothing in connect mode.
            if (MatrixMode == OperatorMatrixModeValue.ConfigMode)
            {
                ConfigMatrixModel.SortAndBindEvents(_geometryMatrix, true);
            }
        }

        private async void GeometryMonitoring_Changed()
        {
            if (MatrixMode != OperatorMatrixModeValue.ConfigMode)
            {
                return;
            }

            // Order matters: the panel mode and title are applied before the new geometry, and the
            // board is marked unsaved at the end.
            MonitoringPanelMode = _geometryMonitoring.MonitoringPanelMode;
            OperatorMonitoringViewModel.Title = _geometryMonitoring.Alias;
            await OperatorMonitoringViewModel.ChangeGeometry(new MonitoringGeometryVM(_geometryMonitoring));
            ConfigMatrixModel.HasUnsavedChanges = true;
        }

        private void ConfigCommandModel_OnPanelsChanged(bool value)
        {
            // The boolean argument is not used; both flags are copied from ConfigCommandModel
            // whichever event fired.
            IsCommutationPanelEnabled = ConfigCommandModel.IsCommutationPanelEnabled;
            IsControlPanelEnabled = ConfigCommandModel.IsControlPanelEnabled;
            ConfigMatrixModel.HasUnsavedChanges = true;
        }

        private void ConfigCommandModel_OnEditMatrixGeometry()
        {
            // The window gets the live geometry object, so its edits raise Changed and reach
            // GeometryMatrix_Changed.
            new EditGeometryWindow(_geometryMatrix).Show();
        }

        private void ConfigCommandModel_OnEditMonitoringGeometry()
        {
            new EditGeometryWindow(_geometryMonitoring).Show();
        }

        private async Task ConfigCommandModel_OnSave()
        {
            // Save keeps the window in config mode; the unsaved flag is cleared only if the update
            // succeeds.
            if (await Save(true))
            {
                ConfigMatrixModel.HasUnsavedChanges = false;
            }
        }

        private bool ConfigCommandModel_OnSaveAs()
        {
            // Returns true at once, before the save started by SaveAs has finished.
            SaveAs();
            return true;
        }

        private async void SaveAs()
        {
            // Save(false) creates a new board; only after success does the window leave config
            // mode.
            if (await Save(false))
            {
                ConfigMatrixModel.HasUnsavedChanges = false;
                LeaveConfigMode();
            }
        }

        /// <summary>
        /// Окно, открытое только для конфигурации поля, закрывается; иначе - возврат в режим соединений
        /// </summary>
        private void LeaveConfigMode()
        {
            if (_openOnlyConfig)
            {
                CommandModel.ChangeMode();
            }
            else
            {
                MatrixMode = OperatorMatrixModeValue.ConnectMode;
                SortMatrixByGeometryMatrix(false);
            }
        }

        /// <summary>
        /// Сохранение поля: существующего (UpdateBoardCommand) или нового (CreateBoardCommand)
        /// </summary>
        private async Task<bool> Save(bool update, bool fromUIThread = true)
        {
            try
            {
                // When false, the saving flag and the wait cursor are left untouched.
                if (fromUIThread)
                {
                    ConfigCommandModel.IsSaving = true;
                    Mouse.OverrideCursor = Cursors.Wait;
                }

                // Only the subscriber of each placeholder is carried over, in the order of the
                // current config matrix.
                var abonentPlaceHolders = ConfigMatrixModel.GetCurrentMatrix().Select(ap => new AbonentPlaceHolder(ap.Abonent)).ToList();
                // Inverse of the mapping in CreateGeometryMonitoring: Details gives Extended and
                // every other panel mode gives Simple.
                var controlBoardMode = _geometryMonitoring.MonitoringPanelMode == MonitoringPanelModeValue.Details ? ControlBoardMode.Extended : ControlBoardMode.Simple;

                // Update sends the existing board's Id; create sends the same fields without an
                // Id.
                if (update)
                {
                    await _mediatr.Send(new UpdateBoardCommand
                    {
                        Id = _operatorBoard.Id,
                        Title = ConfigMatrixModel.Name,
                        SwitchBoardRowsCount = _geometryMatrix.CountRow,
                        SwitchBoardColumnsCount = _geometryMatrix.CountColumn,
                        SwitchBoardAbonentPlaceHolders = abonentPlaceHolders,
                        ControlBoardRowsCount = _geometryMonitoring.CountRow,
                        ControlBoardColumnsCount = _geometryMonitoring.CountColumn,
                        ControlBoardTotalElementsCount = _geometryMonitoring.CountItem,
                        ControlBoardVuAbonents = OperatorMonitoringViewModel.GetAbonentIds(),
                        ControlBoardTitle = _geometryMonitoring.Alias,
                        ControlBoardMode = controlBoardMode,
                        EnableControlBoard = ConfigCommandModel.IsControlPanelEnabled,
                        EnableSwitchBoard = ConfigCommandModel.IsCommutationPanelEnabled,
                        CanControlBoardEdit = ConfigCommandModel.CanControlPanelEdit
                    });
                }
                else
                {
                    await _mediatr.Send(new CreateBoardCommand
                    {
                        Title = ConfigMatrixModel.Name,
                        SwitchBoardRowsCount = _geometryMatrix.CountRow,
                        SwitchBoardColumnsCount = _geometryMatrix.CountColumn,
                        SwitchBoardAbonentPlaceHolders = abonentPlaceHolders,
                        ControlBoardRowsCount = _geometryMonitoring.CountRow,
                        ControlBoardColumnsCount = _geometryMonitoring.CountColumn,
                        ControlBoardTotalElementsCount = _geometryMonitoring.CountItem,
                        ControlBoardVuAbonents = OperatorMonitoringViewModel.GetAbonentIds(),
                        ControlBoardTitle = _geometryMonitoring.Alias,
                        ControlBoardMode = controlBoardMode,
                        EnableControlBoard = ConfigCommandModel.IsControlPanelEnabled,
                        EnableSwitchBoard = ConfigCommandModel.IsCommutationPanelEnabled,
                        CanControlBoardEdit = ConfigCommandModel.CanControlPanelEdit
                    });
                }

                return true;
            }
            catch (ValidationException ex)
            {
                MessageBox.Show(ex.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (BusinessLogicException ex)
            {
                MessageBox.Show(ex.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error save board command");
                MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                if (fromUIThread)
                {
                    ConfigCommandModel.IsSaving = false;
                    Mouse.OverrideCursor = null;
                }
            }

            // Reached after any caught error, each of which has already been shown to the user.
            return false;
        }

        /// <summary>
        /// Выход из режима конфигурации. Несохранённые изменения - вопрос: сохранить, не сохранять или остаться.
        /// </summary>
        /// <returns>null - изменений не было, true - можно выходить, false - остаться в режиме конфигурации</returns>
        public async Task<bool?> ConfigCommandModel_OnCancel(bool fromUIThread)
        {
            // Stays null when there are no unsaved changes, so callers can tell "nothing to save"
            // from "confirmed".
            bool? confirmed = null;

            if (ConfigMatrixModel.HasUnsavedChanges)
            {
                var result = MessageBox.Show("Сохранить изменения конфигурации поля?", SystemSettings.AppName, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.Cancel)
                {
                    return false;
                }

                // Answering Yes with a failed save keeps config mode. Answering No skips saving
                // and still clears the flag: for example, unsaved changes plus No returns true.
                if (result == MessageBoxResult.Yes && !await Save(true, fromUIThread))
                {
                    return false;
                }

                ConfigMatrixModel.HasUnsavedChanges = false;
                confirmed = true;
            }

            // Without the UI thread the method only reports the answer, and leaving config mode is
            // up to the caller.
            if (fromUIThread)
            {
                LeaveConfigMode();
            }

            return confirmed;
        }

        #endregion

        /// <summary>
        /// Undoes every subscription made in the constructor and asks the child models to detach
        /// theirs. Removing the board handler when it was never added, in a config-only window,
        /// does nothing.
        /// </summary>
        public void UnBindEvents()
        {
            _geometryMatrix.Changed -= GeometryMatrix_Changed;
            _geometryMonitoring.Changed -= GeometryMonitoring_Changed;
            MatrixModel.OnSelectedForMonitoring -= MatrixModel_OnSelectedForMonitoring;
            MatrixModel.UnbindEvents();
            ConfigMatrixModel.UnbindEvents();
            CommandModel.UnbindEvents();
            EmergencyCallModel.Close();

            ConfigCommandModel.OnSave -= ConfigCommandModel_OnSave;
            ConfigCommandModel.OnSaveAs -= ConfigCommandModel_OnSaveAs;
            ConfigCommandModel.OnCancel -= ConfigCommandModel_OnCancel;
            ConfigCommandModel.OnReset -= ConfigMatrixModel.Reset;
            ConfigCommandModel.OnEditMatrixGeometry -= ConfigCommandModel_OnEditMatrixGeometry;
            ConfigCommandModel.OnEditMonitoringGeometry -= ConfigCommandModel_OnEditMonitoringGeometry;
            ConfigCommandModel.OnCommutationPanelEnabledChanged -= ConfigCommandModel_OnPanelsChanged;
            ConfigCommandModel.OnControlPanelEnabledChanged -= ConfigCommandModel_OnPanelsChanged;
            ConfigCommandModel.OnCanControlPanelEditChanged -= ConfigCommandModel_OnPanelsChanged;

            _operatorBoard.Changed.Event -= OperatorBoard_Changed;

            if (_currentUser != null)
            {
                _currentUser.Changed.Event -= CurrentUser_Changed;
            }
        }
    }
}
