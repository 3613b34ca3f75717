/*
 * Shows a monitoring view model's level settings in a window whose data context is that view
 * model. The title carries the subscriber name, and the owner is whichever application window was
 * active when this window was created.
 */
using NorraTo.Wpf.ViewModels;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NorraTo.Wpf.Windows
{
    /// <summary>
    /// Логика взаимодействия для AbonentInOutLevelConfig.xaml
    /// </summary>
    public partial class AbonentInOutLevelConfig : Window
    {
        protected MonitoringAbonentInOutLevelConfigVM ViewModel { get; }

        (double inGain, double outGain) Snapshot { get; }

        public AbonentInOutLevelConfig(MonitoringAbonentInOutLevelConfigVM viewModel)
        {
            ViewModel = viewModel;
            Snapshot = (viewModel.InGain, viewModel.OutGain);
            DataContext = ViewModel;
            Title = $"Синапс Матрица - Уровни ({viewModel.AbonentName})";
            InitializeComponent();
            // If no window is active, FirstOrDefault yields null and the window has no owner.
            Owner = System.Windows.Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            Close();
        }

        private void Button_CancelClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking empty window area moves focus to the grid, taking it away from any focused
            // input control.
            grid1.Focus();
        }
    }
}
