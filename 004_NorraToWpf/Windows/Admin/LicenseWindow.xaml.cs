/*
 * Shows a LicenseVM through data binding in a window owned by the window that was active at
 * creation. While it is open, a MainWindow owner is dimmed, and closing restores it.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using NorraTo.Wpf.ViewModels;

namespace NorraTo.Wpf
{
    /// <summary> Interaction logic for LicenseWindow.xaml </summary>
    public partial class LicenseWindow
    {
        private LicenseVM _vm;

        public LicenseWindow(LicenseVM vm)
        {
            InitializeComponent();
            _vm = vm;
            Title = " " + SystemSettings.AppName + " - Лицензии";
            DataContext = _vm;
            // If no window is active, there is no owner and nothing gets dimmed.
            Owner = System.Windows.Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);
            var mainWnd = Owner as MainWindow;
            mainWnd?.ShowBlackout();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Uses the same owner as the constructor, so the dimming is undone only on the window
            // that got it.
            var mainWnd = Owner as MainWindow;
            mainWnd?.HideBlackout();
        }
    }
}
