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
        private readonly DomainStore _store;
        private readonly IServiceProvider _serviceProvider;

        public event Action<string, string> OnLogout;

        public MainWindow(DomainStore store, IServiceProvider serviceProvider)
        {
            InitializeComponent();
            _store = store;
            _serviceProvider = serviceProvider;
            Title = SystemSettings.AppName + " " + SystemSettings.AppVersion;
            UserText.Text = "Пользователь: " + GetCurrentUser()?.Login;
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

        private void ChangeUser_Click(object sender, RoutedEventArgs e)
        {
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

        private async void RedundancyConfigA_Click(object sender, RoutedEventArgs e)
        {
            await EditRedundancyConfig(RedundancyRole.A);
        }

        private async void RedundancyConfigB_Click(object sender, RoutedEventArgs e)
        {
            await EditRedundancyConfig(RedundancyRole.B);
        }

        private async void RedundancyParamsA_Click(object sender, RoutedEventArgs e)
        {
            await EditRedundancyParams(RedundancyRole.A);
        }

        private async void RedundancyParamsB_Click(object sender, RoutedEventArgs e)
        {
            await EditRedundancyParams(RedundancyRole.B);
        }

        private async Task EditRedundancyConfig(RedundancyRole server)
        {
            try
            {
                var vm = _serviceProvider.GetRequiredService<ViewModelFactory>().CreateEditRedundancyConfigDialogVM(server);
                var error = await vm.Load();
                if (error == null && ShowRedundancyDialog(new EditRedundancyConfigDialogWindow(vm)))
                    error = await vm.Save();
                if (error != null)
                    ShowError(error);
            }
            catch (BusinessLogicException ex)
            {
                ShowError(ex.Message);
            }
        }

        private async Task EditRedundancyParams(RedundancyRole server)
        {
            try
            {
                var vm = _serviceProvider.GetRequiredService<ViewModelFactory>().CreateEditRedundancyParamsDialogVM(server);
                var error = await vm.Load();
                if (error == null && ShowRedundancyDialog(new EditRedundancyParamsDialogWindow(vm)))
                    error = await vm.Save();
                if (error != null)
                    ShowError(error);
            }
            catch (BusinessLogicException ex)
            {
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Окна резервирования сами не затемняют главное окно: это делается здесь
        /// </summary>
        private bool ShowRedundancyDialog(Window dialog)
        {
            dialog.Owner = this;
            ShowBlackout();
            var result = dialog.ShowDialog();
            HideBlackout();
            return result == true;
        }

        private static void ShowError(string message)
        {
            MessageBox.Show(message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
