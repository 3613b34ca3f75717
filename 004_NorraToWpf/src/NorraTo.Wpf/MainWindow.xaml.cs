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

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            new SettingsWindow(_serviceProvider.GetRequiredService<SettingsVM>()).ShowDialog();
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
                if (error == null)
                {
                    dialog.Owner = this;
                    ShowBlackout();
                    var result = dialog.ShowDialog();
                    HideBlackout();
                    if (result == true)
                        error = await save();
                }

                if (error != null)
                    ShowError(error);
            }
            catch (BusinessLogicException ex)
            {
                ShowError(ex.Message);
            }
        }

        private static void ShowError(string message)
        {
            MessageBox.Show(message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
