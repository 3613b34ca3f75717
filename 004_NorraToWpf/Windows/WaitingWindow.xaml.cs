/*
 * The caller passes a task, and once the window has loaded it awaits that task, shows any failure
 * in a message box and closes itself in every case. Its owner is the window that was active at
 * construction.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using FluentValidation;
using NorraTo.Application.Exceptions;

namespace NorraTo.Wpf.Windows
{
    /// <summary>
    /// Окно ожидания: показывает сообщение, пока выполняется операция, и закрывается по её завершении.
    /// </summary>
    public partial class WaitingWindow : Window
    {
        private readonly Task _work;

        public WaitingWindow(string message, Task work)
        {
            InitializeComponent();
            Owner = System.Windows.Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);
            Title = " " + SystemSettings.AppName;
            MessageText.Text = message + "...";
            _work = work;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Awaiting here rather than in the constructor lets the window render before the
                // wait; an exception raised by the task is rethrown at this await.
                await _work;
            }
            catch (ValidationException ex)
            {
                MessageBox.Show(ex.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (BusinessLogicException ex)
            {
                MessageBox.Show(ex.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception)
            {
                MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                Close();
            }
        }
    }
}
