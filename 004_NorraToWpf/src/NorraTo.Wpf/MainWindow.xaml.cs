using System;
using System.Windows;
using NorraTo.Application.Store;
using NorraTo.Domain.Models;

namespace NorraTo.Wpf
{
    /// <summary>
    /// Главное окно администратора.
    /// </summary>
    public partial class MainWindow : Window, IMainWindow
    {
        private readonly DomainStore _store;

        public event Action<string, string> OnLogout;

        public MainWindow(DomainStore store)
        {
            InitializeComponent();
            _store = store;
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
    }
}
