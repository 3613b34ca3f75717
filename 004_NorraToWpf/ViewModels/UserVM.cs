/*
 * Drives the user edit dialog in one of three modes. A null user means create. An existing user
 * with forPasswordChange changes only the password. Otherwise only login and role are edited.
 * SaveCommand sends the matching MediatR command and raises OnFinished on success. Validation
 * failures go to per-field error events, and other errors go to message boxes. IsSaving shows a
 * wait cursor and disables both commands while a save runs. The VM follows the user's Changed
 * event until Close is called.
 */
using FluentValidation;
using Microsoft.Extensions.Logging;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Store;
using NorraTo.Application.UseCases.Users.Commands;
using NorraTo.Domain.Models;
using NorraTo.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NorraTo.Wpf.ViewModels
{
    public class UserVM : ViewModelBase
    {
        private readonly ILogger<UserVM> _logger;
        private readonly MediatR.IMediator _mediatr;
        private readonly DomainStore _store;

        public User User { get; private set; }


        public string _login;
        public string Login 
        {
            get => _login;
            set => SetProperty(ref _login, value);
        }

        public string _password;
        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        private UserRole? _role;
        public UserRole? Role
        {
            get => _role;
            set => SetProperty(ref _role, value);
        }

        public bool IsNew => User == null;
        /// <summary>
        /// True when creating a user, or when editing anyone other than the user currently signed
        /// in according to the store.
        /// </summary>
        public bool IsNotCurrentUser => User == null || User.Id != _store.Users.Current.Id;
        public bool IsPasswordChange { get; private set; }

        /// <summary>
        /// Lists every UserRole value and builds a new list on each read.
        /// </summary>
        public List<UserRole> RoleList => Enum.GetValues(typeof(UserRole)).Cast<UserRole>().ToList();

        public System.Windows.Input.ICommand SaveCommand { get; set; }
        public System.Windows.Input.ICommand CancelCommand { get; set; }

        /// <summary>
        /// With a null user the VM is in create mode and forPasswordChange is ignored. Otherwise
        /// the fields are copied from the user, and the VM follows the user's later changes.
        /// </summary>
        public UserVM(MediatR.IMediator mediatr, DomainStore store, ILogger<UserVM> logger, User user, bool forPasswordChange)
        {
            _logger = logger;
            _mediatr = mediatr;
            _store = store;

            if (user != null)
            {
                User = user;
                User.Changed.Event += UpdateUserData;

                Login = user.Login;
                Role = user.Role;
                IsPasswordChange = forPasswordChange;
            }

            // OnFinished is raised only after a successful save. Both commands are disabled while
            // IsSaving is true.
            SaveCommand = new AsyncCommand(async () =>
            {
                var result = await SaveChanges();
                if (result)
                    OnFinished?.Invoke();
            }, () => !IsSaving);

            CancelCommand = new DelegateCommand(o =>
            {
                OnFinished?.Invoke();
            }, o => !IsSaving);
        }

        /// <summary>
        /// Keeps the shown login and role in step with changes to the user made elsewhere,
        /// overwriting unsaved edits to those two fields. The password is not touched.
        /// </summary>
        private void UpdateUserData(User sender, EventArgs args)
        {
            Login = sender.Login;
            Role = sender.Role;
        }

        /// <summary>
        /// Drops the Changed subscription. Call it when the dialog closes, so the user object no
        /// longer holds a reference to this VM.
        /// </summary>
        public void Close()
        {
            if (User != null)
            {
                User.Changed.Event -= UpdateUserData;
            }
        }


        public delegate void OnFinishedDelegate();
        public event OnFinishedDelegate OnFinished;

        public delegate void OnLoginErrorDelegate(string errorMessage);
        public event OnLoginErrorDelegate OnLoginError;

        public delegate void OnPasswordErrorDelegate(string errorMessage);
        public event OnPasswordErrorDelegate OnPasswordError;

        public delegate void OnRoleErrorDelegate(string errorMessage);
        public event OnRoleErrorDelegate OnRoleError;

        private bool _isSaving;
        /// <summary>
        /// Setting the flag switches the global mouse cursor to wait or back to default. It also
        /// makes both commands re-check CanExecute, which depends on this flag.
        /// </summary>
        public bool IsSaving
        {
            get => _isSaving;
            set
            {
                _isSaving = value;
                if (_isSaving)
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                else
                    System.Windows.Input.Mouse.OverrideCursor = null;

                (CancelCommand as DelegateCommand)?.RaiseCanExecuteChanged();
                (SaveCommand as AsyncCommand)?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Picks the command by mode. A new user sends login, password and role. A password change
        /// sends id and password only. An ordinary edit sends id, login and role. Returns true on
        /// success; every failure is reported and returns false, and finally clears IsSaving.
        /// </summary>
        private async Task<bool> SaveChanges()
        {
            try
            {
                IsSaving = true;
                // Trims the login and writes it back, so " admin " is sent and shown as "admin".
                if (!string.IsNullOrEmpty(Login)) Login = Login.Trim();

                if (IsNew)
                {
                    var command = new CreateUserCommand();
                    command.Login = Login;
                    command.Password = Password;
                    command.Role = Role;
                    await _mediatr.Send(command);
                }
                else
                {
                    if (IsPasswordChange)
                    {
                        var command = new ChangeUserPasswordCommand();
                        command.Id = User.Id;
                        command.Password = Password;
                        await _mediatr.Send(command);
                    }
                    else
                    {
                        var command = new ChangeUserCommand();
                        command.Id = User.Id;
                        command.Login = Login;
                        command.Role = Role;
                        await _mediatr.Send(command);
                    }
                }
                return true;
            }
            catch (ValidationException ex)
            {
                // Routes each failure by property name. Login, Password and Role failures raise
                // that field's event once, for the first failure only: two Login failures raise
                // OnLoginError once. A failure under any other name gets its own message box.
                var errors = ex.Errors.Select(e => new { Name = e.PropertyName, Message = e.ErrorMessage }).ToList();
                var loginError = false;
                var passwordError = false;
                var roleError = false;
                foreach (var error in errors)
                {
                    switch (error.Name)
                    {
                        case nameof(UserVM.Login):
                            if (loginError) continue;
                            OnLoginError?.Invoke(error.Message);
                            loginError = true;
                            break;
                        case nameof(UserVM.Password):
                            if (passwordError) continue;
                            OnPasswordError?.Invoke(error.Message);
                            passwordError = true;
                            break;
                        case nameof(UserVM.Role):
                            if (roleError) continue;
                            OnRoleError?.Invoke(error.Message);
                            roleError = true;
                            break;
                        default:
                            System.Windows.MessageBox.Show(error.Message, SystemSettings.AppName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                            break;
                    }
                }
                return false;
            }
            catch (BusinessLogicException ex)
            {
                System.Windows.MessageBox.Show(ex.Message, SystemSettings.AppName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                return false;
            }
            catch (Exception ex)
            {
                // Unexpected errors are logged with the exception, and the user sees only a
                // generic apology.
                _logger.LogError(ex, "Error at SaveChanges command");
                System.Windows.MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                return false;
            }
            finally
            {
                IsSaving = false;
            }
        }
    }
}
