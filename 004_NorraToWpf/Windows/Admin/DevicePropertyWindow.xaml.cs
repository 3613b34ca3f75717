/*
 * Shows and edits one device's properties in a window placed over the active window. The
 * constructor builds a DeviceVM through the factory, binds it as DataContext and subscribes to its
 * events. After that, the view model drives closing and error display, while this class only shows
 * messages and forwards keys and clicks to it. Window_Closing undoes the constructor's
 * subscriptions and lifts the main window's blackout, so the two must stay paired.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataGrid = System.Windows.Controls.DataGrid;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;
using NorraTo.Wpf.ViewModels;
using NorraTo.Domain.Models;
using System.ComponentModel;

namespace NorraTo.Wpf
{
	/// <summary>
	/// Interaction logic for DevicePropertyWindow.xaml
	/// </summary>
	public partial class DevicePropertyWindow : Window
    {
		public DeviceVM _vm;
        private ViewModelFactory _vmFactory;

        public DevicePropertyWindow(ViewModelFactory vmFactory, Device device)
        {
            InitializeComponent();

			_vmFactory = vmFactory;

			// Falls back to the device Id when Title is null or empty, so an untitled device with
			// Id 7 gets a title ending in " - 7".
			Title = " " + SystemSettings.AppName + " - " + (string.IsNullOrEmpty(device.Title) ? $"{device.Id}" : $"{device.Title}");
			
			_vm = _vmFactory.CreateDeviceVM(device);

            _vm.OnFinished += this.Close;
            _vm.OnDisplayNameError += this.ShowDisplayNameMessage;
            _vm.OnCommentError += this.ShowCommentMessage;
			_vm.OnCommonError += this.ShowCommonError;

			this.DataContext = _vm;
            
            // Устанавливаем текущее окно активным
            Owner = System.Windows.Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);

			// Затемняем содержимое главного окна
			var mainWindow = (Owner as MainWindow);
			// Owner is whichever window is active at construction; the blackout is shown only when
			// that owner is a MainWindow, otherwise nothing is dimmed.
			mainWindow?.ShowBlackout();

            // Window_Closing removes a newly created but equal delegate, which works because
            // delegates with the same target and method compare equal.
            abonentListBox.MouseDoubleClick += new MouseButtonEventHandler(abonentListBox_MouseDoubleClick);
		}

        private void RemoveFocus(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
                Focus();
		}
        /// <summary>
        /// The view model raises these error handlers to show text under the matching field; the
        /// SelectionChanged handlers below hide it once the user edits that field.
        /// </summary>
        private void ShowDisplayNameMessage(string message)
        {
            ErrorMessageAboutDisplayName.Text = message;
            ErrorMessageAboutDisplayName.Visibility = Visibility.Visible;
        }
        private void ShowCommentMessage(string message)
        {
            ErrorMessageAboutComment.Text = message;
            ErrorMessageAboutComment.Visibility = Visibility.Visible;
        }

        private void ShowCommonError(string errorMessage)
		{
			MessageBox.Show(errorMessage, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
		}

		private void DisplayNameTexBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            ErrorMessageAboutDisplayName.Text = "";
            ErrorMessageAboutDisplayName.Visibility = Visibility.Collapsed;
        }

        private void CommentText_SelectionChanged(object sender, RoutedEventArgs e)
        {
            ErrorMessageAboutComment.Text = "";
            ErrorMessageAboutComment.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Closes the view model, then detaches every handler the constructor attached so the view
        /// model no longer calls into this window.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            _vm.Close();
            
            _vm.OnFinished -= this.Close;

            _vm.OnDisplayNameError -= this.ShowDisplayNameMessage;
            _vm.OnCommentError -= this.ShowCommentMessage;
			_vm.OnCommonError -= this.ShowCommonError;

            // Устанавливаем текущее окно неактивным
            var mainWindow = (Owner as MainWindow);
            mainWindow?.HideBlackout();

            abonentListBox.MouseDoubleClick -= new MouseButtonEventHandler(abonentListBox_MouseDoubleClick);
		}


		private void TextBox_KeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.Return:
					{
						// Enter copies the box's current text into DisplayName before saving, so
						// the save uses exactly what is typed.
						_vm.DisplayName = DisplayNameTexBox.Text;
						_vm.SaveCommand.Execute(null);
						break;
					}

				case Key.Escape:
					{
						break;
					}
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Existing text is selected so typing replaces it.
            DisplayNameTexBox.Focus();
            if (!string.IsNullOrEmpty(DisplayNameTexBox.Text))
            {
                DisplayNameTexBox.SelectAll();
            }
        }

        private void OnCloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void abonentListBox_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            // A double click on empty space leaves SelectedItem null and edits nothing, whereas
            // Enter in abonentListBox_KeyDown calls EditAbonent without this check.
            if(abonentListBox.SelectedItem != null)
            {
                _vm.EditAbonent();
            }
        }

        private void abonentListBox_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                {
                    _vm.EditAbonent();
                    break;
                }

                case Key.Escape:
                {
                    Close();
                    break;
                }
            }
        }
    }
}
