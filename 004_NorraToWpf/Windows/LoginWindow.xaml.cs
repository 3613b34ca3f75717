/*
 * Login dialog: the button sends a UserLoginCommand through MediatR with the typed credentials and
 * this workstation's id. Success sets DialogResult to true, which closes the dialog when it is
 * shown modally. Fill pre-populates the fields, turning null into empty text. Failures stay in the
 * window as text: validation errors one per line, business-rule messages as they are, and anything
 * else as a generic apology.
 */
using System;
using System.Linq;
using System.Windows;
using FluentValidation;
using MediatR;
using NorraTo.Application.Exceptions;
using NorraTo.Application.UseCases.Authorization.Commands;

namespace NorraTo.Wpf
{
    /// <summary>
    /// Окно входа: отправляет UserLoginCommand, при отказе показывает сообщение.
    /// </summary>
    public partial class LoginWindow : Window
    {
        private readonly IMediator _mediator;

        public LoginWindow(IMediator mediator)
        {
            InitializeComponent();
            _mediator = mediator;
            Title = SystemSettings.AppName + " " + SystemSettings.AppVersion + " - Вход";
        }

        public void Fill(string login, string password)
        {
            LoginTextBox.Text = login ?? string.Empty;
            PasswordBox.Password = password ?? string.Empty;
        }

        private async void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            ErrorText.Text = string.Empty;
            // The button is disabled for the duration of the request so a second click cannot send
            // another command; finally re-enables it on every outcome.
            LoginButton.IsEnabled = false;
            try
            {
                await _mediator.Send(new UserLoginCommand
                {
                    Login = LoginTextBox.Text,
                    Password = PasswordBox.Password,
                    WorkstationId = SystemSettings.WorkstationId
                });
                DialogResult = true;
            }
            catch (ValidationException ex)
            {
                ErrorText.Text = string.Join(Environment.NewLine, ex.Errors.Select(x => x.ErrorMessage));
            }
            catch (BusinessLogicException ex)
            {
                ErrorText.Text = ex.Message;
            }
            catch (Exception)
            {
                ErrorText.Text = "Извините, непредвиденная ошибка! Повторите попытку позднее.";
            }
            finally
            {
                LoginButton.IsEnabled = true;
            }
        }
    }
}
