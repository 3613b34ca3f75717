/*
 * Opens a properties window for one matrix subscriber: it builds a details view model from the
 * mediator and placeholder, uses that view model as data context and title source, and releases
 * its event subscriptions once the window has closed.
 */
using MediatR;
using NorraTo.Domain.Models;
using NorraTo.Wpf.ViewModels.Operator;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NorraTo.Wpf.Windows.Operator
{
    /// <summary>
    /// Логика взаимодействия для AbonentConnectPropertyWindow.xaml
    /// </summary>
    public partial class AbonentConnectPropertyWindow : Window
    {
        public MatrixItemDetailsVM ItemVM { get; set; }

        public AbonentConnectPropertyWindow(IMediator mediatr, AbonentPlaceHolder abonentPlaceHolder)
        {
            InitializeComponent();
            Owner = System.Windows.Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);
            ItemVM = new MatrixItemDetailsVM(mediatr, abonentPlaceHolder);

            Title = $" {SystemSettings.AppName} - Свойства {ItemVM.Name}";
            // The group name is appended in parentheses only when it is non-empty, giving e.g. "
            // AppName - Свойства Name (Group)".
            if (!string.IsNullOrEmpty(ItemVM.GroupName))
                Title += $" ({ItemVM.GroupName})";

            DataContext = ItemVM;
            Closed += (s, e) => ItemVM.UnbindEvents();
        }

        private void OnCloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }
    }
}
