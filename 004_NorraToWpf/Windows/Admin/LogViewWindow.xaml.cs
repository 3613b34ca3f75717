/*
 * Log viewer window bound to a LogVM. Like the other admin windows, it takes the active window as
 * its owner, dims that owner while open if it is the MainWindow, and removes the dimming on
 * closing.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using NorraTo.Wpf.ViewModels;

namespace NorraTo.Wpf
{
    /// <summary> Interaction logic for LogViewWindow.xaml </summary>
    public partial class LogViewWindow
    {
        private readonly LogVM _vm;
        public LogViewWindow(LogVM vm)
        {
            InitializeComponent();
            this._vm = vm;
            Title = " " + SystemSettings.AppName + " - Просмотр логов";
            DataContext = _vm;
            // FirstOrDefault returns null when no window is active, which leaves the window
            // without an owner.
            Owner = System.Windows.Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);
            var mainWnd = Owner as MainWindow;
            mainWnd?.ShowBlackout();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing cannot be cancelled here, so the dimming is always removed when this handler
            // runs.
            var mainWnd = Owner as MainWindow;
            mainWnd?.HideBlackout();
        }
    }
}
