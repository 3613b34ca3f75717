/*
 * Displays a single error message string in a text block. The window takes the active window as
 * its owner and dims it while open when that owner is the MainWindow.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace NorraTo.Wpf
{
    // Interaction logic for ErrorMessageWindow.xaml
    public partial class ErrorMessageWindow
    {
        public ErrorMessageWindow(string message)
        {
            InitializeComponent();
            Title = " " + SystemSettings.AppName + " - Просмотр ошибок устройства";
            // Owner is set before the dimming call, and the closing handler reads the same Owner
            // to undo it.
            Owner = System.Windows.Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);
            var mainWnd = Owner as MainWindow;
            mainWnd?.ShowBlackout();

            // The message is shown exactly as passed in, with no formatting.
            ErrorTextBlock.Text = message;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // A null owner or one that is not a MainWindow fails the pattern, and nothing happens.
            if (Owner is MainWindow mainWnd)
                mainWnd.HideBlackout();
        }
    }
}
