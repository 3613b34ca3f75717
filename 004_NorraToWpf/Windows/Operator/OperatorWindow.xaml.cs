/*
 * Hosts the operator matrix through an OperatorMatrixManager and decides the window's sizing mode.
 * Only an Admin with the commutation panel disabled gets a resizable window with a maximize box.
 * Every other case keeps the window maximized and strips the maximize box from the Win32 style.
 * The Closing handler depends on the mode. In config mode it either asks through
 * ConfigCommandModel_OnCancel or cancels the close and runs the config cancel command. In other
 * modes it closes the monitoring panel first and then closes again. The Space key works as
 * push-to-talk, and through IMainWindow the window exposes the current user and forwards logout
 * requests.
 */
using NorraTo.Wpf.ViewModels;
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using NorraTo.Wpf.Controls;
using System.Windows.Input;
using System.Runtime.InteropServices;
using NorraTo.Application.Store;
using NorraTo.Wpf.ViewModels.Operator;
using System.Threading.Tasks;
using NorraTo.Application.Exceptions;
using NorraTo.Domain.Models;
using FluentValidation;
using System.Linq;
using OperatorMonitoring = NorraTo.Wpf.ViewModels.Operator.OperatorMonitoring;

namespace NorraTo.Wpf
{
    /// <summary>
    /// Логика взаимодействия для OperatorWindow.xaml
    /// </summary>
    public partial class OperatorWindow : Window, IMainWindow
    {
        #region WinApi
        
        /// <summary>
        /// GWL_STYLE indexes the window style word, and WS_MAXIMIZEBOX is the style bit that shows
        /// the maximize button.
        /// </summary>
        const int GWL_STYLE = -16;
        const int WS_MAXIMIZEBOX = 0x00010000;

        [DllImport("user32.dll")]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            var hwnd = new WindowInteropHelper((Window)sender).Handle;
            var value = GetWindowLong(hwnd, GWL_STYLE);

            // ANDing with the complement clears only the maximize bit and leaves the other style
            // bits intact.
            SetWindowLong(hwnd, GWL_STYLE, value & ~WS_MAXIMIZEBOX);
        }

        #endregion

        #region SystemCreds
        
        /// <summary>
        /// When true, closing in config mode asks for confirmation instead of always returning to
        /// the operator view.
        /// </summary>
        private bool _openOnlyConfig;
        private DomainStore _store;

        public OperatorMatrixManager MatrixManager { get; private set; }

        /// <summary>
        /// True means locked maximized with no maximize box. It becomes false only for an Admin
        /// whose commutation panel is disabled.
        /// </summary>
        private bool isMaximize = true;

        public OperatorWindow(DomainStore store, OperatorMatrixManager operatorMatrixManager, bool openOnlyConfig = false)
        {
            InitializeComponent();

            _store = store;
            _openOnlyConfig = openOnlyConfig;

            MatrixManager = operatorMatrixManager;
            if (!operatorMatrixManager.IsCommutationPanelEnabled && _store.Users.Current != null && _store.Users.Current.Role == UserRole.Admin)
            {
                isMaximize = false;
            }
            else
            {
                isMaximize = true;
            }

            this.DataContext = MatrixManager;

            // A mode change from the command model closes this window.
            MatrixManager.CommandModel.OnChangeMode += Close;

            Title = SystemSettings.AppName + " " + SystemSettings.AppVersion + " - " + operatorMatrixManager.ConfigMatrixModel.Name;

            Closing += new System.ComponentModel.CancelEventHandler(OperatorWindow_Closing);

            var hwnd = new WindowInteropHelper(this).Handle;
            var value = GetWindowLong(hwnd, GWL_STYLE);
            // Both branches reuse the current style: value & ~0x00010000 clears the maximize bit,
            // while value | 0x00010000 sets it. ResizeMode is kept in step with the bit.
            if (isMaximize)
            {
                SetWindowLong(hwnd, GWL_STYLE, value & ~WS_MAXIMIZEBOX);
                ResizeMode = ResizeMode.CanMinimize;
            }
            else
            {
                this.ResizeMode = ResizeMode.CanResize;
                SetWindowLong(hwnd, GWL_STYLE, value | WS_MAXIMIZEBOX);
            }
           
        }

        private async void OperatorWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Without an initialized store or an operator board, the close proceeds with no
            // checks.
            if (MatrixManager.StoreStateIsNotInited || !MatrixManager.IsOperatorBoardSet) return;

            try
            {
                if (MatrixManager.MatrixMode == OperatorMatrixModeValue.ConfigMode)
                {
                    if (_openOnlyConfig)
                    {
                        bool? confirmed;

                        Mouse.OverrideCursor = Cursors.Wait;
                        confirmed = null;
                        // The confirmation runs on the thread pool and is waited for
                        // synchronously, so e.Cancel can still be set before Closing returns.
                        // Exceptions from it arrive wrapped in an AggregateException, which the
                        // general catch unwraps.
                        Task.Run(async () =>
                        {
                            confirmed = await MatrixManager.ConfigCommandModel_OnCancel(false);
                        }).Wait();

                        // Only an explicit false keeps the window open; true or a null result lets
                        // it close.
                        if (confirmed != null && confirmed == false)
                        {
                            e.Cancel = true;
                            return;
                        }
                    }
                    else
                    {
                        // Without the config-only launch the close is always refused, and the
                        // window stays open while config mode is cancelled.
                        e.Cancel = true;
                        MatrixManager.ConfigCommandModel.CancelCommand.Execute(null);
                        return;
                    }
                }
                else
                {
                    // An existing override cursor is kept; the finally block clears it in every
                    // case.
                    if (Mouse.OverrideCursor == null)
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                    }

                    // Закрытие откладывается до сброса режимов панели контроля: после await отмена уже не действует
                    e.Cancel = true;
                    await MatrixManager.OperatorMonitoringViewModel.ClosePanel();
                    // Unsubscribing first makes the second Close skip this handler, so it is not
                    // deferred again.
                    Closing -= OperatorWindow_Closing;
                    Close();
                }
            }
            catch (ValidationException ex)
            {
                MessageBox.Show(
                    ex.Message,
                    SystemSettings.AppName,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );

                e.Cancel = true;
            }
            catch (BusinessLogicException ex)
            {
                MessageBox.Show(
                    ex.Message,
                    SystemSettings.AppName,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );

                e.Cancel = true;
            }
            catch (Exception ex)
            {
                string message = "Извините, непредвиденная ошибка! Повторите попытку позднее.";
                // A BusinessLogicException wrapped by the synchronous wait above still shows its
                // own message; any other failure gets the generic text.
                if (ex.InnerException != null && ex.InnerException is BusinessLogicException)
                {
                    message = ex.InnerException.Message;
                }

                MessageBox.Show(
                    message,
                    SystemSettings.AppName,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );

                e.Cancel = true;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        #endregion

        /// <summary>
        /// Called by dialogs such as the geometry editor, which show the panel while open and hide
        /// it on close.
        /// </summary>
        public void ShowBlackout()
        {
            BlackoutPanel.Visibility = Visibility.Visible;
        }

        public void HideBlackout()
        {
            BlackoutPanel.Visibility = Visibility.Collapsed;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // In locked mode the maximized size becomes the minimum. In resizable mode the minimum
            // is 600 wide by 500 high, and column 1 of the first Grid found sizes to its content.
            this.WindowState = WindowState.Maximized;
            if (isMaximize)
            {
                this.MinHeight = this.ActualHeight;
                this.MinWidth = this.ActualWidth;
            }
            else
            {
                this.MinHeight = 500;
                this.MinWidth = 600;

                var mainGrid = ControlFinder.FindVisualChildren<Grid>(this).FirstOrDefault();
                if (mainGrid != null)
                {
                    mainGrid.ColumnDefinitions[1].Width = GridLength.Auto;
                }
            }

            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

            MatrixManager.SortMatrixByGeometryMatrix(false);

            //слежение за изменением роли пользователя
            if (GetCurrentUser() != null && GetCurrentUser().Role == UserRole.Admin)
            {
                MatrixManager.OnChangeUser += Logout;
            }
        }

        private void OnCloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        private void OnMatrixResetExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // In connect mode a Default matrix state resets and any other state cancels; config
            // mode resets its own model, and other modes do nothing.
            switch (MatrixManager.MatrixMode)
            {
                case OperatorMatrixModeValue.ConnectMode:
                    if (MatrixManager.MatrixModel.State == OperatorMatrixState.Default)
                        MatrixManager.CommandModel.ResetCommand.Execute(null);
                    else
                        MatrixManager.CommandModel.CancelCommand.Execute(null);
                    break;

                case OperatorMatrixModeValue.ConfigMode:
                    MatrixManager.ConfigCommandModel.ResetCommand.Execute(null);
                    break;
            }
        }

        public void PTTExecuted()
        {
            // Every condition must hold: connect mode, an enabled control panel and detail view,
            // push-to-talk microphone mode and a selected item that can use the microphone. No
            // push-to-talk may already come from the mic button.
            if (MatrixManager != null &&
                MatrixManager.MatrixMode == OperatorMatrixModeValue.ConnectMode && MatrixManager.IsControlPanelEnabled &&
                MatrixManager.MonitoringPanelMode == OperatorMonitoring.MonitoringPanelModeValue.Details &&
                MatrixManager.CommandModel.MicrophoneMode == MicrophoneModeValue.PushToTalk &&
                MatrixManager.OperatorMonitoringViewModel != null &&
                MatrixManager.OperatorMonitoringViewModel.SelectedItem != null &&
                MatrixManager.PushToTalkSource != PushToTalkSourceValue.BtnMic &&
                MatrixManager.OperatorMonitoringViewModel.SelectedItem.CanActivateMicrophone)
            {
                MatrixManager.CommandModel.ActivateMicrophoneCommand.Execute(null);
                MatrixManager.PushToTalkSource = PushToTalkSourceValue.Key;
                // The Key source and the KeyUp handler are set together, and HandleSpaceKeyPressUp
                // removes both on release.
                Window.GetWindow(this).KeyUp += new KeyEventHandler(HandleSpaceKeyPressUp);
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Space)
            {
                return;
            }

            // Repeated KeyDown events from a held Space find the source already set to Key, so the
            // microphone is not activated again.
            if (MatrixManager.PushToTalkSource == PushToTalkSourceValue.None)
            {
                PTTExecuted();
            }

            // Marking Space as handled while it drives push-to-talk keeps it from also pressing a
            // focused control.
            e.Handled = MatrixManager.PushToTalkSource == PushToTalkSourceValue.Key;
        }

        void HandleSpaceKeyPressUp(object sender, KeyEventArgs e)
        {
            var parent = Window.GetWindow(this);
            if (e.Key == Key.Space)
            {
                // A new delegate to the same method and target compares equal, so this removes the
                // handler added in PTTExecuted.
                parent.KeyUp -= new KeyEventHandler(HandleSpaceKeyPressUp);
                MatrixManager.CommandModel.OffMicrophoneCommand.Execute(null);
                MatrixManager.PushToTalkSource = PushToTalkSourceValue.None;
            }
        }

        #region IMainWindow

        public event OnLogoutDelegate OnLogout;

        public User GetCurrentUser()
        {
            return _store.Users.Current;
        }

        /// <summary>
        /// Raised when the matrix manager reports a user change, passing the previous login and
        /// password to the listener.
        /// </summary>
        public void Logout(string oldLogin, string oldPwd)
        {
            OnLogout?.Invoke(oldLogin, oldPwd);
        }
        #endregion

        private void Window_Closed(object sender, EventArgs e)
        {
            // Detaches the matrix manager's event bindings once the window is gone.
            MatrixManager.UnBindEvents();
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (isMaximize)
            {
                // In locked mode a restore to Normal is turned straight back into Maximized. The
                // matrix margin is recomputed in every state except Minimized.
                if (this.WindowState == System.Windows.WindowState.Normal)
                {
                    this.WindowState = System.Windows.WindowState.Maximized;
                }

                if (WindowState != WindowState.Minimized)
                    OperatorMatrixCtrl.SetMatrixMargin();
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!isMaximize)
            {
                // Only the resizable window lets the monitoring view's size change, so only it
                // recalculates on resize.
                MatrixManager.OperatorMonitoringViewModel.ReCalculate();
            }
        }

        #region IMainWindow

        public delegate void OnLogoutDelegate(string oldLogin, string oldPwd);
        
        #endregion
    }
}
