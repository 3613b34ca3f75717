using System;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using NorraTo.Application.Store;
using NorraTo.Domain.Models;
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
    }
}
