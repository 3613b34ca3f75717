/*
 * Same dialog pattern for an EditRedundancyParamsDialogVM: data binding does the editing, OK
 * returns true from ShowDialog, and Cancel leaves the result false.
 */
using System.Windows;
using System.Windows.Controls;
using NorraTo.Wpf.ViewModels;

namespace NorraTo.Wpf
{
    /// <summary>
    /// Логика взаимодействия для EditRedundancyParamsDialogWindow.xaml
    /// </summary>
    public partial class EditRedundancyParamsDialogWindow : Window
    {
        public EditRedundancyParamsDialogWindow(EditRedundancyParamsDialogVM vm)
        {
            DataContext = vm;
            InitializeComponent();
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Only valid for a window shown modally; a modeless window throws here.
            DialogResult = true;
            Close();
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
