/*
 * Shows one device in the admin monitoring layout. It copies the device's title into bindable
 * properties and follows the device's Changed event, so edits to the device refresh the display.
 * SetDomainObject detaches from the previous device before it attaches to the new one, and Remove
 * drops the subscription when the item is discarded. ExecuteCommand turns failures of an async
 * action into message boxes.
 */
using Microsoft.Extensions.Logging;
using NorraTo.Application.Exceptions;
using NorraTo.Domain.Models;
using NorraTo.Wpf.Extensions;
using System;
using FluentValidation;
using System.Threading.Tasks;

namespace NorraTo.Wpf.ViewModels
{
    public class AdminDeviceMonitoringItemVM : MonitoringItemBaseVM<Device>
    {
        private string _title;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        private string _tooltipValue;
        public string ToolTipValue
        {
            get => _tooltipValue;
            set => SetProperty(ref _tooltipValue, value);
        }

        private string DeviceId { get; set; }

        private readonly ILogger _logger;

        /// <summary>
        /// Runs the action and lets no exception escape. Validation and business-logic errors show
        /// their own message in a box titled with the application name. Any other error is logged
        /// and replaced by a generic apology.
        /// </summary>
        private async Task ExecuteCommand(Func<Task> action)
        {
            try
            {
                await action();
            }
            catch (ValidationException ex)
            {
                System.Windows.MessageBox.Show(ex.Message, SystemSettings.AppName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
            catch (BusinessLogicException ex)
            {
                System.Windows.MessageBox.Show(ex.Message, SystemSettings.AppName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error at ExecuteCommand command");
                System.Windows.MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
        }
        public AdminDeviceMonitoringItemVM(ILogger logger):base()
        {
            _logger = logger;
        }

        private void UpdateDataProperties(Device device)
        {
            if (device == null)
            {
                Title = null;
                ToolTipValue = null;
                return;
            }
            // Falls back to the id when the title is null or empty: a device with Title "" and Id
            // "D7" shows "D7". The tooltip still takes the raw title, so it may be empty.
            Title = string.IsNullOrEmpty(device.Title) ? device.Id : device.Title;
            DomainObject = device;
            ToolTipValue = device.Title;
        }

        private void Changed_Event(Device sender, EventArgs args) => UpdateDataProperties(sender);

        public override bool IsEmpty() => DomainObject == null;

        /// <summary>
        /// Order matters here. Remove detaches from the device held now before DomainObject is
        /// replaced, or the old device would keep rewriting this item's title. Passing null clears
        /// the title and tooltip and leaves the item empty.
        /// </summary>
        public override void SetDomainObject(Device domainObject)
        {
            Remove();
            UpdateDataProperties(domainObject);
            DomainObject = domainObject;
            if (domainObject != null)
            {
                domainObject.Changed.Event += Changed_Event;
            }
        }
        public override bool IsEqualDomainObject(object obj)
        {
            return DomainObject == obj;
        }
        /// <summary>
        /// Only unsubscribes. DomainObject stays set, so IsEmpty does not change.
        /// </summary>
        public override void Remove()
        {
            if (DomainObject != null)
            {
                DomainObject.Changed.Event -= Changed_Event;
            }
        }
    }
}
