/*
 * Admin main window. It binds the matrix view model and the monitoring panel view model to their
 * controls and enables the matrix command buttons from the matrix state. It also opens modal
 * dialogs for settings, connections, the log, the license and redundancy. Each awaited matrix
 * action is followed by UpdateMatrixButtons. Selecting a monitoring cell switches the matrix into
 * abonent picking, and the picked abonent comes back through an event and is attached to the
 * panel. Both closing and changing user first shut the monitoring panel down, only once, guarded
 * by a flag.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Store;
using NorraTo.Domain.Models;
using NorraTo.Domain.Models.Redundancy.Enums;
using NorraTo.Wpf.ViewModels;

namespace NorraTo.Wpf
{
    /// <summary>
    /// Главное окно администратора.
    /// </summary>
    public partial class MainWindow : Window, IMainWindow
    {
        private readonly MatrixVM _matrixVM;
        private readonly AdminMonitoringVM _monitoringVM;
        /// <summary>
        /// Set when monitoring shutdown begins. It makes CloseMonitoring run at most once and lets
        /// the second Closing pass.
        /// </summary>
        private bool _monitoringClosed;
        private readonly DomainStore _store;
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Carries the previous login and password; the change-user menu passes two nulls.
        /// </summary>
        public event Action<string, string> OnLogout;

        public MainWindow(DomainStore store, IServiceProvider serviceProvider)
        {
            InitializeComponent();
            _store = store;
            _serviceProvider = serviceProvider;
            Title = SystemSettings.AppName + " " + SystemSettings.AppVersion;
            // When no current user is set, only the prefix is shown.
            UserText.Text = "Пользователь: " + GetCurrentUser()?.Login;

            // Матрица администратора и панель контроля
            _matrixVM = _serviceProvider.GetRequiredService<MatrixVM>();
            // Matrix events keep the buttons, the status text and the monitoring attachment in
            // step with the matrix.
            _matrixVM.OnSelectedChange += UpdateMatrixButtons;
            _matrixVM.OnIsConnectingChange += MatrixVM_IsConnectingChange;
            _matrixVM.OnOveredChange += MatrixVM_OveredChange;
            _matrixVM.OnAbonentSelectedForMonitoring += MatrixVM_AbonentSelectedForMonitoring;
            MatrixCtrl.DataContext = _matrixVM;

            // The factory receives MonitoringSelectedChanged as a callback, so selecting a panel
            // cell drives the matrix state.
            _monitoringVM = _serviceProvider.GetRequiredService<ViewModelFactory>().CreateAdminMonitoringVM(MonitoringSelectedChanged);
            MonitoringPanel.DataContext = _monitoringVM;
            // The panel layout is recalculated from the scroll viewer's new width and height on
            // every resize.
            MonitoringScroll.SizeChanged += (s, e) => _monitoringVM.ReCalculate(e.NewSize.Width, e.NewSize.Height);
            DevicesCombo.ItemsSource = _store.Devices;

            // Sets the initial button state before any matrix event arrives.
            UpdateMatrixButtons();
            // Closing is intercepted to finish monitoring shutdown asynchronously; Closed then
            // releases the matrix view model.
            Closing += MainWindow_Closing;
            Closed += MainWindow_Closed;
        }

        public void ShowBlackout()
        {
            BlackoutPanel.Visibility = Visibility.Visible;
        }

        public void HideBlackout()
        {
            BlackoutPanel.Visibility = Visibility.Collapsed;
        }

        public User GetCurrentUser()
        {
            return _store.Users.Current;
        }

        public void Logout(string oldlogin, string oldpwd)
        {
            OnLogout?.Invoke(oldlogin, oldpwd);
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            new SettingsWindow(_serviceProvider.GetRequiredService<SettingsVM>()).ShowDialog();
        }

        private async void ChangeUser_Click(object sender, RoutedEventArgs e)
        {
            // Monitoring is closed before the logout event. Because the flag is then set, a later
            // Closing of this window is not cancelled again.
            await CloseMonitoring();
            Logout(null, null);
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ConnectionView_Click(object sender, RoutedEventArgs e)
        {
            var vm = _serviceProvider.GetRequiredService<ConnectionsVM>();
            new ConnectionViewWindow(vm).ShowDialog();
            // The dialog is modal, so events are unbound only after it has closed.
            vm.UnbindEvents();
        }

        private void LogView_Click(object sender, RoutedEventArgs e)
        {
            new LogViewWindow(_serviceProvider.GetRequiredService<LogVM>()).ShowDialog();
        }

        private void License_Click(object sender, RoutedEventArgs e)
        {
            new LicenseWindow(_serviceProvider.GetRequiredService<LicenseVM>()).ShowDialog();
        }

        /// <summary>
        /// The A and B handlers, for both config and params, share one flow; only the role and the
        /// dialog type differ.
        /// </summary>
        private async void RedundancyConfigA_Click(object sender, RoutedEventArgs e)
        {
            var vm = _serviceProvider.GetRequiredService<ViewModelFactory>().CreateEditRedundancyConfigDialogVM(RedundancyRole.A);
            await EditRedundancy(vm.Load, new EditRedundancyConfigDialogWindow(vm), vm.Save);
        }

        private async void RedundancyConfigB_Click(object sender, RoutedEventArgs e)
        {
            var vm = _serviceProvider.GetRequiredService<ViewModelFactory>().CreateEditRedundancyConfigDialogVM(RedundancyRole.B);
            await EditRedundancy(vm.Load, new EditRedundancyConfigDialogWindow(vm), vm.Save);
        }

        private async void RedundancyParamsA_Click(object sender, RoutedEventArgs e)
        {
            var vm = _serviceProvider.GetRequiredService<ViewModelFactory>().CreateEditRedundancyParamsDialogVM(RedundancyRole.A);
            await EditRedundancy(vm.Load, new EditRedundancyParamsDialogWindow(vm), vm.Save);
        }

        private async void RedundancyParamsB_Click(object sender, RoutedEventArgs e)
        {
            var vm = _serviceProvider.GetRequiredService<ViewModelFactory>().CreateEditRedundancyParamsDialogVM(RedundancyRole.B);
            await EditRedundancy(vm.Load, new EditRedundancyParamsDialogWindow(vm), vm.Save);
        }

        /// <summary>
        /// Читает данные сервера, показывает диалог и по OK записывает их; текст ошибки команды показывается сообщением.
        /// Окна резервирования сами не затемняют главное окно: это делается здесь
        /// </summary>
        private async Task EditRedundancy(Func<Task<string>> load, Window dialog, Func<Task<string>> save)
        {
            try
            {
                var error = await load();
                // A load error skips the dialog entirely and is reported below.
                if (error == null)
                {
                    dialog.Owner = this;
                    ShowBlackout();
                    // Saving happens only when ShowDialog returns true; false or null (the dialog
                    // was cancelled or closed) skips it.
                    var result = dialog.ShowDialog();
                    HideBlackout();
                    if (result == true)
                        error = await save();
                }

                // One message box covers either a load error or a save error.
                if (error != null)
                    ShowError(error);
            }
            catch (BusinessLogicException ex)
            {
                // Only BusinessLogicException becomes a message here; other exceptions propagate
                // to the awaiting click handler.
                ShowError(ex.Message);
            }
        }

        private static void ShowError(string message)
        {
            MessageBox.Show(message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void UpdateMatrixButtons()
        {
            // Each button mirrors a Can* flag of the matrix view model, so it reflects the state
            // left by the last action.
            ConnectButton.IsEnabled = _matrixVM.CanConnect;
            ConferenceButton.IsEnabled = _matrixVM.CanCreateConference;
            GroupButton.IsEnabled = _matrixVM.CanCreateGroup;
            DisconnectButton.IsEnabled = _matrixVM.CanDisconnect;
            LockButton.IsEnabled = _matrixVM.CanLock;
            UnlockButton.IsEnabled = _matrixVM.CanUnlock;
            ResetButton.IsEnabled = _matrixVM.CanReset;

            // Only the two picking states write a hint; other states leave InfoText as it is.
            switch (_matrixVM.State)
            {
                case AdminMatrixState.SelectingMain:
                    InfoText.Text = "Выберите главного абонента группы среди выбранных";
                    break;
                case AdminMatrixState.SelectingForMonitoring:
                    InfoText.Text = "Выберите абонента для панели контроля";
                    break;
            }
        }

        /// <summary>
        /// Any change of the connecting state, whatever its value, clears the hint and refreshes
        /// the buttons.
        /// </summary>
        private void MatrixVM_IsConnectingChange(bool isConnecting = false)
        {
            InfoText.Text = string.Empty;
            UpdateMatrixButtons();
        }

        private void MatrixVM_OveredChange(string info, MessageType messageType = MessageType.Info)
        {
            // Hover information from the matrix replaces the status line.
            InfoText.Text = info;
        }

        private async void Connect_Click(object sender, RoutedEventArgs e)
        {
            await _matrixVM.Connect();
            UpdateMatrixButtons();
        }

        private async void Conference_Click(object sender, RoutedEventArgs e)
        {
            await _matrixVM.ConnectAsConference();
            UpdateMatrixButtons();
        }

        private void Group_Click(object sender, RoutedEventArgs e)
        {
            // Группа создаётся щелчком по заголовку главного абонента (MatrixVM.ConnectAsGroup).
            _matrixVM.CreateGroup();
        }

        private async void Disconnect_Click(object sender, RoutedEventArgs e)
        {
            await _matrixVM.Disconnect();
            UpdateMatrixButtons();
        }

        private async void Lock_Click(object sender, RoutedEventArgs e)
        {
            await _matrixVM.LockConnection();
            UpdateMatrixButtons();
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            InfoText.Text = string.Empty;
            // The status line is cleared before the matrix is reset.
            _matrixVM.Reset(true);
        }

        /// <summary>
        /// Выбрана (или снята с выбора) ячейка панели контроля: матрица переходит в выбор абонента для неё.
        /// </summary>
        private void MonitoringSelectedChanged(bool selected)
        {
            // Deselecting returns the matrix to Default and clears the hint. When a cell is
            // selected, UpdateMatrixButtons writes the picking hint. The device button is enabled
            // only while a cell is selected.
            _matrixVM.State = selected ? AdminMatrixState.SelectingForMonitoring : AdminMatrixState.Default;
            DeviceToPanelButton.IsEnabled = selected;
            if (!selected)
            {
                InfoText.Text = string.Empty;
            }

            UpdateMatrixButtons();
        }

        private async void MatrixVM_AbonentSelectedForMonitoring(Abonent abonent)
        {
            // This is async void, so every exception is handled here. Validation and business
            // errors show their own text, and anything else shows a generic message. The cursor
            // override is removed in finally, even on failure.
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                await _monitoringVM.AttachItemToAbonent(abonent);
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
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        private void DevicesCombo_DropDownOpened(object sender, EventArgs e)
        {
            // Refreshing re-reads the store's device collection each time the list opens.
            DevicesCombo.Items.Refresh();
        }

        private void DeviceToPanel_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when no device is selected; a device is attached without awaiting,
            // unlike an abonent.
            if (DevicesCombo.SelectedItem is Device device)
            {
                _monitoringVM.AttachItemToDevice(device);
            }
        }

        /// <summary>
        /// Снимает режимы прослушивания / диалога и (по вопросу) тестовые режимы абонентов панели контроля.
        /// </summary>
        private async System.Threading.Tasks.Task CloseMonitoring()
        {
            if (_monitoringClosed)
            {
                return;
            }

            // The flag is set before the await, so a repeated call during shutdown returns at
            // once. It is never reset, so after a failure closing still proceeds.
            _monitoringClosed = true;
            try
            {
                await _monitoringVM.Close(true);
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
        }

        private async void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_monitoringClosed)
            {
                return;
            }

            // The first Closing is cancelled and monitoring is closed asynchronously. Close is
            // then queued on the dispatcher; that second Closing sees the flag set and is allowed.
            e.Cancel = true;
            await CloseMonitoring();
            await Dispatcher.BeginInvoke(new Action(Close));
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // The matrix view model is released only after the window has actually closed.
            _matrixVM.Close();
        }
    }
}
