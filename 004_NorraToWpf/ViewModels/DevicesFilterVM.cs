/*
 * Builds a bindable list of selectable device entries from the devices held in the shared store
 * when the view model is constructed.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using NorraTo.Application.Store;
using System.Collections.ObjectModel;

namespace NorraTo.Wpf.ViewModels
{
    public class DevicesFilterVM : ViewModelBase
    {
        private readonly ILogger<DevicesFilterVM> _logger;
        private readonly IMediator _mediatr;
        private readonly DomainStore _store;
        private readonly ViewModelFactory _vmFactory;

        public ObservableCollection<DeviceView> DeviceItems { get; set; }

        public DevicesFilterVM(IMediator mediatr, DomainStore store, ILogger<DevicesFilterVM> logger, ViewModelFactory vmFactory)
        {
            _logger = logger;
            _mediatr = mediatr;
            _store = store;
            _vmFactory = vmFactory;

            // The entries are copied once here, so DeviceItems does not follow later changes to
            // the store by itself.
            DeviceItems = new ObservableCollection<DeviceView>();
            foreach(var d in _store.Devices)
            {
                // Each entry starts unselected, because the DeviceView constructor sets Selected
                // to false.
                DeviceItems.Add(new DeviceView(d));
            }
        }
    }
}
