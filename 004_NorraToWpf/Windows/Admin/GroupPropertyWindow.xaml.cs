/*
 * Edits a group's name and color through a GroupVM supplied by the caller, shown over the active
 * window with the main window dimmed. The view model closes the window through OnFinished and
 * reports name problems through OnNameError. Keyboard handlers push the typed name and picked
 * color into it before running its save or cancel commands. Closing is refused while a save is in
 * progress; only once it is allowed are the view model's events detached and the blackout lifted.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ColorPickerLib.Controls;
using NorraTo.Domain.Models;
using NorraTo.Wpf.Controls;
using NorraTo.Wpf.ViewModels;
using Color = System.Windows.Media.Color;

namespace NorraTo.Wpf
{
	/// <summary>
	/// Interaction logic for GroupPropertyWindow.xaml
	/// </summary>
	public partial class GroupPropertyWindow : Window
    {
        private GroupVM _vm;

        public GroupPropertyWindow(GroupVM vm)
        {
            InitializeComponent();
            
			// An empty vm.Name marks a new group, giving the "Новая группа" title; otherwise the
			// group's name is shown.
			Title = " " + SystemSettings.AppName + " - " + (string.IsNullOrEmpty(vm.Name) ? "Новая группа" : $"Группа {vm.Name}");

            _vm = vm;
            _vm.OnFinished += this.Close;
            _vm.OnNameError += this.ShowNameError;

			DataContext = _vm;

            // Устанавливаем текущее окно активным
            Owner = System.Windows.Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);

			// Затемняем содержимое главного окна
			var mainWindow = (Owner as MainWindow);
			mainWindow?.ShowBlackout();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling while IsSaving is set keeps the window open until the save ends; nothing
            // below runs in that case.
            if (_vm.IsSaving)
            {
                e.Cancel = true;
                return;
            }

            _vm.Close();

			_vm.OnFinished -= this.Close;
            _vm.OnNameError -= this.ShowNameError;

            // Устанавливаем текущее окно неактивным
            var mainWindow = (Owner as MainWindow);
            mainWindow?.HideBlackout();
		}

        private void ShowNameError(string errorMessage)
        {
            ErrorMessageAboutName.Text = errorMessage;
            ErrorMessageAboutName.Visibility = Visibility.Visible;
        }

        private void NameText_SelectionChanged(object sender, RoutedEventArgs e)
        {
            ErrorMessageAboutName.Text = "";
            ErrorMessageAboutName.Visibility = Visibility.Collapsed;
        }


        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    {
                        // Marking Enter handled stops it from bubbling further up the element tree
                        // once the save starts.
                        e.Handled = true;
                        _vm.Name = NameText.Text;
                        // A null picker selection becomes a default Color, whose channels are all
                        // zero.
                        _vm.SelectedColor = ColorPicker.SelectedColor ?? new Color();
                        _vm.SaveCommand.Execute(null);
                        break;
                    }

                case Key.Escape:
                    {
                        e.Handled = true;
                        _vm.CancelCommand.Execute(null);
                        break;
                    }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            NameText.Focus();
            if (!string.IsNullOrEmpty(NameText.Text))
            {
                NameText.SelectAll();
            }

            // Walks the picker's visual tree to the named toggle button and then to its inner
            // chrome, and makes the chrome unfocusable so keyboard focus does not stop on it apart
            // from the toggle button.
            var toggleButton = ControlFinder.FindVisualChild<ToggleButton>(ColorPicker, "PART_ColorPickerToggleButton");

            var chrome = ControlFinder.FindVisualChild<ToggleButton>(toggleButton, "ToggleButtonChrome");

            chrome.Focusable = false;
        }


        private void OnCloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void ColorPicker_KeyDown(object sender, KeyEventArgs e)
        {
            var colorPicker = sender as ColorPicker;
            switch(e.Key)
            {
                case Key.Return:
                case Key.Escape:
                {
                    // Enter or Escape inside the picker closes its popup and returns focus to the
                    // toggle button; handling the key keeps it from bubbling further.
                    colorPicker.IsOpen = false;
                    var toggleButton = ControlFinder.FindVisualChild<ToggleButton>(colorPicker, "PART_ColorPickerToggleButton");
                    toggleButton.Focus();
                    e.Handled = true;
                    break;
                }
            }
        }
    }
}
