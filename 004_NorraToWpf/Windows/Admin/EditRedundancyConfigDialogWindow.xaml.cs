/*
 * Code-behind for a modal dialog bound to an EditRedundancyConfigDialogVM. OK sets DialogResult to
 * true; Cancel only closes, so ShowDialog returns false.
 */
using System.Windows;
using System.Windows.Controls;
using NorraTo.Wpf.ViewModels;

namespace NorraTo.Wpf
{
    /// <summary>
    /// Логика взаимодействия для EditRedundancyConfigDialogWindow.xaml
    /// </summary>
    public partial class EditRedundancyConfigDialogWindow : Window
    {
        public EditRedundancyConfigDialogWindow(EditRedundancyConfigDialogVM vm)
        {
            // The DataContext is set before InitializeComponent, so bindings in the XAML see the
            // view model as soon as they are created.
            DataContext = vm;
            InitializeComponent();
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult throws unless the window was opened with ShowDialog.
            DialogResult = true;
            Close();
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
