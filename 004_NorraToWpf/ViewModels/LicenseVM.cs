using MediatR;
using NorraTo.Application.Store;
using NorraTo.Application.UseCases.License.Commands;
using NorraTo.Domain.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using NorraTo.Wpf.Extensions;

namespace NorraTo.Wpf.ViewModels
{
    public class LicenseVM : ViewModelBase
    {
        private readonly IMediator _mediatr;
        private readonly DomainStore _store;
        private readonly ViewModelFactory _vmFactory;

        private string _copyright;
        public string Copyright
        {
            get => _copyright;
            set => SetProperty(ref _copyright, value);
        }

        private string _keyId;
        public string KeyId
        {
            get => _keyId;
            set => SetProperty(ref _keyId, value);
        }

        private List<LicenseInfoItem> _licenseItems = new List<LicenseInfoItem>();
        public List<LicenseInfoItem> LicenseItems
        {
            get => _licenseItems;
            set => SetProperty(ref _licenseItems, value);
        }

        public LicenseVM(ViewModelFactory vmFactory,
            IMediator mediatr,
            DomainStore store)
        {
            _mediatr = mediatr;
            _store = store;
            _vmFactory = vmFactory;
            // Subscribing before the load is started means the change raised by that load reaches
            // LicenseChangedEvent.
            _store.License.Changed.Event += LicenseChangedEvent;

            // The continuation runs only if the task faults and is scheduled on the
            // synchronization context current at construction, so the message box is raised
            // through that context. It shows only the message of the AggregateException's inner
            // exception.
            Task.Run(async () => { await _mediatr.Send(new LoadLicenseCommand()); })
                .ContinueWith(t => MessageBox.Show(t.Exception.InnerException.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error),
                    CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void LicenseChangedEvent(LicenseSubStore sender, System.EventArgs args)
        {
            Copyright = sender.License.Copyright;
            KeyId = sender.License.KeyId;
            LicenseItems = sender.License.LicenseInfoItems;
        }
    }
}
