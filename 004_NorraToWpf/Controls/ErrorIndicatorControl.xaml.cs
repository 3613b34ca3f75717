using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using NorraTo.Application.Store;
using NorraTo.Domain.Models;
using NorraTo.Wpf.ViewModels;

namespace NorraTo.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for ErrorIndicatorControl.xaml
    /// </summary>
    public partial class ErrorIndicatorControl : UserControl
    {
        DomainStore _store = null;

        /// <summary>
        /// Collects error messages from devices
        /// </summary>
        private class DeviceErrorInfo
        {
            /// <summary>
            /// Contains error info
            /// </summary>
            public class ErrorInfo
            {
                /// <summary>
                /// Device originating the error
                /// </summary>
                public string deviceId;

                /// <summary>
                /// Error
                /// </summary>
                public string Error = string.Empty;

                /// <summary>
                /// Time of creation
                /// </summary>
                public DateTime ErrorTime = DateTime.Now;

                /// <summary>
                /// Def
                /// </summary>
                public ErrorInfo() { }

                /// <summary>
                /// Stores device originating the error and the error
                /// </summary>
                /// <param name="dev_id">Device originating the error</param>
                /// <param name="error">Error message</param>
                public ErrorInfo(string dev_id, string error)
                {
                    this.deviceId = dev_id;
                    this.Error = error;
                }

                /// <summary>
                /// Override
                /// </summary>
                /// <returns>String representation</returns>
                public override string ToString()
                {
                    // The time is formatted with the current culture.
                    return string.Format("{0} Device:{1} Error:{2}",
                        this.ErrorTime.ToString(),
                        deviceId,
                        this.Error);
                }
            }

            /// <summary>
            /// Device monitored
            /// </summary>
            public Device device;

            /// <summary>
            /// List of ErrorInfo encountered
            /// </summary>
            public List<ErrorInfo> errors;

            /// <summary>
            /// Def. Constructor
            /// </summary>
            public DeviceErrorInfo() { }

            /// <summary>
            /// Registeres origin device and initializes error container
            /// </summary>
            /// <param name="dev"></param>
            public DeviceErrorInfo(Device dev)
            {
                device = dev;
                this.errors = new List<ErrorInfo>();
            }
        }

        /// <summary>
        /// Collects errors by device
        /// </summary>
        Dictionary<string, DeviceErrorInfo> _deviceErrors = new Dictionary<string, DeviceErrorInfo>();

        /// <summary>
        /// Def. constructor
        /// </summary>
        public ErrorIndicatorControl()
        {
            InitializeComponent();
        }

        bool blinking = false;
        /// <summary>
        /// Blinking 
        /// </summary>
        public bool IsBlinking
        {
            get { return blinking; }
            set { blinking = value; }
        }

        /// <summary>
        /// Subscribe to devices for being notified about detected errors
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Usercontrol's data context is preserved in WPF after being unloaded
            // but NorraTo.Wpf.ViewModels.CommandVM are diposed
            // therefore we get disposed object instead of VM
            // only check for null.
            var vm = this.DataContext as CommandVM;

            if (vm != null)
            {
                // The store is kept so Unloaded can tell whether a subscription was made.
                this._store = vm.Store;

                // Subscribe to devices
                SubscribeToDevicesUpdateEvent();

            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Null when Loaded found no CommandVM, so there is nothing to unsubscribe.
            if (this._store == null)
                return;

            UnSubscribeToDevicesUpdateEvent();
        }

        private void SubscribeToDevicesUpdateEvent()
        {
            foreach (var d in this._store.Devices.GetFullList())
            {
                // Device ids must be unique, because Dictionary.Add throws on a repeated key.
                this._deviceErrors.Add(d.Id, new DeviceErrorInfo(d));
                d.Changed.Event += DeviceChanged_Event;
            }

            this._store.Devices.Changed.Event += DevicesListChanged_Event;
        }

        private void UnSubscribeToDevicesUpdateEvent()
        {
            // Unsubscription uses the stored devices rather than the current store list, so
            // devices already removed from the store are also detached.
            this._store.Devices.Changed.Event -= DevicesListChanged_Event;

            // Unsubscribe from devices
            foreach (var d in this._deviceErrors)
            {
                d.Value.device.Changed.Event -= DeviceChanged_Event;
            }

            // Clearing also drops every collected error message.
            this._deviceErrors.Clear();

        }

        private void DeviceChanged_Event(Device sender, System.EventArgs args)
        {
            DeviceErrorInfo dei;

            // Events from devices not registered in the dictionary are ignored.
            if (!this._deviceErrors.TryGetValue(sender.Id, out dei))
                return;

            // An empty message means the device has recovered, so all of its stored errors are
            // dropped and the indicator is rechecked.
            if (string.IsNullOrEmpty(sender.ErrorMsg))
            {
                dei.errors.Clear();
                CheckIndicator();

                return;
            }

            // Text is matched against every stored error of the device, not just the last one.
            if (dei.errors.Exists(x => x.Error == sender.ErrorMsg))
            {
                // Do not add duplicate errors
                return;
            }

            dei.errors.Add(new DeviceErrorInfo.ErrorInfo(sender.Id, sender.ErrorMsg));
            CheckIndicator();

        }

        /// <summary>
        /// Any change to the device list rebuilds the subscriptions from scratch, which also
        /// discards all collected errors.
        /// </summary>
        private void DevicesListChanged_Event(DevicesSubStore sender, DevicesSubStoreChangedEventArgs args)
        {
            UnSubscribeToDevicesUpdateEvent();
            SubscribeToDevicesUpdateEvent();
        }

        private string GetDeviceErrors()
        {
            // Newest errors first
            var errs = this._deviceErrors.SelectMany(x => x.Value.errors).OrderByDescending(y => y.ErrorTime);

            // One error per line.
            return System.String.Join("\n", errs.Select(x => x.ToString()));
        }

        private bool ContainsErrors()
        {
            return (this._deviceErrors.SelectMany(x => x.Value.errors).Any());
        }

        private void BlinkEllipse_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Blinking stops before the modal window opens. The fill stays dark red while errors
            // remain, because viewing does not clear them.
            StopIndicator();

            ErrorMessageWindow wnd = new ErrorMessageWindow(GetDeviceErrors());
            wnd.ShowDialog();
        }

        /// <summary>
        /// Starts/stops blinkings and sets indicator color as suits
        /// </summary>
        private void CheckIndicator()
        {
            HighlightIndicator();

            // The "Blink" resource must be a Storyboard. Begin restarts it on each new error.
            Storyboard blink = this.FindResource("Blink") as Storyboard;

            if (ContainsErrors())
            {
                blink.Begin();
            }
            else
            {
                blink.Stop();
            }
        }

        private void StopIndicator()
        {
            var story = this.FindResource("Blink") as Storyboard;
            story.Stop();

            HighlightIndicator();
        }

        private void HighlightIndicator()
        {
            // Dark red whenever any device holds an error, grey otherwise.
            this.BlinkEllipse.Fill = new SolidColorBrush(ContainsErrors() ? Colors.DarkRed : Colors.Gray);
        }
    }
}
