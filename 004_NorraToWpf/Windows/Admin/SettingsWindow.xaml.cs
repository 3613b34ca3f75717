/*
 * Hosts the settings window over a SettingsVM, with four list boxes for users, groups, boards and
 * intercom groups that each open the matching edit command. The constructor attaches one shared
 * double-click handler and one key handler to all four, and Window_Closing removes them again.
 * Closing is refused while the view model is saving. A double click does not edit at once: it arms
 * a one-shot mouse-up handler, and Enter calls that same handler directly.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Button = System.Windows.Controls.Button;
using DataGrid = System.Windows.Controls.DataGrid;
using Image = System.Windows.Controls.Image;
using ListBox = System.Windows.Controls.ListBox;
using NorraTo.Wpf.ViewModels;
using System.ComponentModel;

namespace NorraTo.Wpf
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        private readonly SettingsVM _vm;

        public SettingsWindow(SettingsVM vm)
        {
            InitializeComponent();

            _vm = vm;

			Title = " " + SystemSettings.AppName + " - Настройки";

			DataContext = _vm;

            // Устанавливаем текущее окно активным
            Owner = System.Windows.Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);

			// Затемняем содержимое главного окна
			var mainWindow = (Owner as MainWindow);
			// HideBlackout in Window_Closing reverses this, again only when the owner is a
			// MainWindow.
			mainWindow?.ShowBlackout();

            UserListBox.MouseDoubleClick += ListBox_OnDoubleClick;
            UserListBox.KeyDown += ListBox_OnKeyDown;

            GroupListBox.MouseDoubleClick += ListBox_OnDoubleClick;
            GroupListBox.KeyDown += ListBox_OnKeyDown;

            	BoardListBox.MouseDoubleClick += ListBox_OnDoubleClick;
            	BoardListBox.KeyDown += ListBox_OnKeyDown;

			IntercomGroupListBox.MouseDoubleClick += ListBox_OnDoubleClick;
			IntercomGroupListBox.KeyDown += ListBox_OnKeyDown;
		}
        
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_vm.IsSaving)
			{
				e.Cancel = true;
				return;
			}

            _vm.Close();

            UserListBox.MouseDoubleClick -= ListBox_OnDoubleClick;
            UserListBox.KeyDown -= ListBox_OnKeyDown;
            
            GroupListBox.MouseDoubleClick -= ListBox_OnDoubleClick;
            GroupListBox.KeyDown -= ListBox_OnKeyDown;

			BoardListBox.MouseDoubleClick -= ListBox_OnDoubleClick;
			BoardListBox.KeyDown -= ListBox_OnKeyDown;

			IntercomGroupListBox.MouseDoubleClick -= ListBox_OnDoubleClick;
			IntercomGroupListBox.KeyDown -= ListBox_OnKeyDown;

			// Устанавливаем текущее окно неактивным
			var mainWindow = (Owner as MainWindow);
			mainWindow?.HideBlackout();
		}

        private void OnCloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        #region События элементов управления

        /// <summary>
        /// Marks the double click handled and subscribes to the next MouseLeftButtonUp, so the edit
        /// runs when the button is released after the double click.
        /// </summary>
        private void ListBox_OnDoubleClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            if (sender is Selector lb)
                lb.MouseLeftButtonUp += ListBox_OnMouseLeftButtonUp;
		}

		private void ListBox_OnMouseLeftButtonUp(object sender, RoutedEventArgs e)
		{
			if (sender is Selector lb)
            {
                // Unsubscribing first makes the handler run once per double click; when reached
                // from Enter it was never subscribed, and the removal does nothing.
                lb.MouseLeftButtonUp -= ListBox_OnMouseLeftButtonUp;
            	// sender is exactly one of the four boxes, so at most one of these commands runs.
            	if (lb == UserListBox)
            	    _vm.EditUserCommand.Execute(null);

            	if (lb == GroupListBox)
            	    _vm.EditGroupCommand.Execute(null);
                
                if (lb == BoardListBox)
            	    _vm.EditBoardCommand.Execute(null);

                if (lb == IntercomGroupListBox)
                    _vm.EditIntercomGroupCommand.Execute(null);
            }
        }

        private void ListBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;

                ListBox_OnMouseLeftButtonUp(sender, e);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                // Climbs the logical parents from the clicked button to the first focusable
                // element and focuses it, moving focus off the button.
                FrameworkElement parent = (FrameworkElement)button.Parent;

                while (parent != null
                       && parent.Focusable == false)
                {
                    parent = (FrameworkElement)parent.Parent;
                }
                
                parent.Focus();
            }
		}

        private void OnDeviceGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is DataGrid grid)
            {
                // Replaces DeviceSelectedItems with a fresh list of the grid's current selection
                // on every change, so clearing the selection yields an empty list.
                _vm.DeviceSelectedItems = grid.SelectedItems.Cast<DeviceVM>().ToList();
            }
        }

        #endregion
    }
}
