/*
 * Handles a notice that a device was deleted. ValidateAndPrepare looks the Id up in the store's
 * Devices, and Process removes that Id from Devices.
 */
using Newtonsoft.Json;

using NorraTo.Application.Store;

namespace NorraTo.Application.Services.SynapseService
{
    public class NotifyDeviceDeleted : NotifyBase
    {
        public string Id { get; private set; }

        public NotifyDeviceDeleted(string id)
        {
            this.Id = id;
        }

        public override string ToString()
        {
            string json = JsonConvert.SerializeObject(this);
            return $"{nameof(NotifyDeviceDeleted)}: {json}";
        }

        internal override void ValidateAndPrepare(DomainStore domainStore)
        {
            // The returned device is discarded; only the lookup call matters here.
            domainStore.Devices.GetById(this.Id, false);
        }

        internal override void Process(DomainStore domainStore)
        {
            domainStore.Devices.Remove(this.Id);
        }
    }
}
