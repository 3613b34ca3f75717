/*
 * Dialog for creating a user, editing one or changing a password, backed by a UserVM. The
 * constructor enables fields according to the mode, subscribes to the view model's finish and
 * error events, and binds the view model as DataContext. The password is pushed to the view model
 * by hand from the PasswordBox. Closing is refused while the view model is saving; otherwise the
 * window tells the view model to close and unsubscribes every handler it attached.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using NorraTo.Wpf.ViewModels;

namespace NorraTo.Wpf
{
    /// <summary>
    /// Пользователь: логин, пароль и роль (UserVM).
    /// </summary>
    public partial class UserPropertyWindow : Window
    {
        private readonly UserVM _vm;

        public UserPropertyWindow(UserVM vm)
        {
            InitializeComponent();

            _vm = vm;
            Title = " " + SystemSettings.AppName + " - " + (vm.IsNew ? "Новый пользователь" : "Пользователь " + vm.Login);

            // Логин и роль не меняются при смене пароля, пароль - при изменении пользователя; свою роль менять нельзя
            LoginTextBox.IsEnabled = !vm.IsPasswordChange;
            PasswordBox.IsEnabled = vm.IsNew || vm.IsPasswordChange;
            RoleComboBox.IsEnabled = !vm.IsPasswordChange && vm.IsNotCurrentUser;

            _vm.OnFinished += Close;
            _vm.OnLoginError += ShowLoginError;
            _vm.OnPasswordError += ShowPasswordError;
            _vm.OnRoleError += ShowRoleError;

            DataContext = _vm;

            // The window active at construction becomes the owner; when none is active, Owner
            // stays null.
            Owner = System.Windows.Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);
        }

        private void ShowLoginError(string errorMessage)
        {
            ErrorMessageAboutLogin.Text = errorMessage;
        }

        private void ShowPasswordError(string errorMessage)
        {
            ErrorMessageAboutPassword.Text = errorMessage;
        }

        private void ShowRoleError(string errorMessage)
        {
            ErrorMessageAboutRole.Text = errorMessage;
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password cannot be bound, so each change is copied into the view model
            // here.
            _vm.Password = PasswordBox.Password;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_vm.IsSaving)
            {
                e.Cancel = true;
                return;
            }

            _vm.Close();

            _vm.OnFinished -= Close;
            _vm.OnLoginError -= ShowLoginError;
            _vm.OnPasswordError -= ShowPasswordError;
            _vm.OnRoleError -= ShowRoleError;
        }
    }
}
