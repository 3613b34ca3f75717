/*
 * Edits an intercom group view model in a window that reacts to the view model's events:
 * OnFinished closes the window and OnNameError shows a message under the name box. While open, the
 * window dims its owner if that owner is the MainWindow. Window_Closing removes the dimming and
 * the event handlers, unless the view model is saving, in which case closing is refused. Enter
 * copies the typed name and runs SaveCommand; Escape runs CancelCommand.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using NorraTo.Wpf.ViewModels;

namespace NorraTo.Wpf
{
    // Interaction logic for IntercomGroupPropertyWindow.xaml
    public partial class IntercomGroupPropertyWindow
    {
        private NorraTo.Wpf.ViewModels.IntercomGroupVM _vm;

        public IntercomGroupPropertyWindow(NorraTo.Wpf.ViewModels.IntercomGroupVM vm)
        {
            InitializeComponent();
            // A null or empty name gives the new-group caption; otherwise the caption shows the
            // group's name.
            Title = " " + SystemSettings.AppName + " - " + (string.IsNullOrEmpty(vm.Name) ? "Новая интерком группа" : "Интерком группа " + vm.Name);

            _vm = vm;
            // These handlers are removed again in Window_Closing.
            _vm.OnFinished += Close;
            _vm.OnNameError += ShowNameError;
            DataContext = _vm;

            // The owner is whichever window is active now; if none is, Owner stays null and no
            // dimming happens.
            Owner = System.Windows.Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);
            var mainWnd = Owner as MainWindow;
            mainWnd?.ShowBlackout();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Any close, including one raised by OnFinished, is cancelled while a save is in
            // progress.
            if (_vm.IsSaving)
            {
                e.Cancel = true;
                return;
            }
            _vm.Close();
            _vm.OnFinished -= Close;
            _vm.OnNameError -= ShowNameError;

            var mainWnd = Owner as MainWindow;
            mainWnd?.HideBlackout();
        }

        private void ShowNameError(string errorMessage)
        {
            ErrorMessageAboutName.Text = errorMessage;
            ErrorMessageAboutName.Visibility = Visibility.Visible;
        }

        private void NameText_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Any caret or selection change in the name box, typing included, hides the error
            // again.
            ErrorMessageAboutName.Text = "";
            ErrorMessageAboutName.Visibility = Visibility.Collapsed;
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                // Marked handled so the key does not reach other handlers after this one.
                e.Handled = true;
                // Copied directly so the save uses the typed text even if the binding has not yet
                // updated the source.
                _vm.Name = NameText.Text;
                _vm.SaveCommand.Execute(null);
                break;

                case Key.Escape:
                e.Handled = true;
                _vm.CancelCommand.Execute(null);
                break;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.NameText.Focus();
            // An existing name is selected so that typing replaces it; an empty box just gets
            // focus.
            if (!string.IsNullOrEmpty(this.NameText.Text))
            {
                this.NameText.SelectAll();
            }
        }

        /// <summary>
        /// Goes through Window_Closing, so the saving guard and the cleanup apply here too.
        /// </summary>
        private void OnCloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }
    }
}
