/*
 * A modal device picker built on DevicesFilterVM. It is owned by the active window, dims a
 * MainWindow owner while open, and lifts the dimming in Window_Closing. Callers preset and read
 * SelectedDevices, and OK closes the dialog with a true result.
 */
using NorraTo.Wpf.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using NorraTo.Domain.Models;

namespace NorraTo.Wpf
{
    public partial class DevicesFilterWindow: Window
    {
        private readonly DevicesFilterVM _vm;

        public DevicesFilterWindow(DevicesFilterVM vm)
        {
            InitializeComponent();

            _vm = vm;

            this.Title = " " + SystemSettings.AppName + " - Устройства";
            this.DataContext = _vm;
            this.Owner = System.Windows.Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);
            if (Owner is MainWindow)
                ((MainWindow) Owner).ShowBlackout();
        }

        public List<Device> SelectedDevices
        {
            get
            {
                return _vm.DeviceItems.Where(x => x.Selected).Select(y => y.Device).ToList();
            }
            set
            {
                var devices = value;

                // A null or empty list keeps the existing selection.
                if (devices == null || devices.Count == 0)
                    return;

                foreach (var item in _vm.DeviceItems)
                    item.Selected = devices.Exists(x => x.Id == item.Device.Id);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (Owner is MainWindow)
                ((MainWindow) Owner).HideBlackout();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog returns true, and the close then runs Window_Closing, which removes the
            // blackout.
            this.DialogResult = true;
            this.Close();
        }
    }
}
