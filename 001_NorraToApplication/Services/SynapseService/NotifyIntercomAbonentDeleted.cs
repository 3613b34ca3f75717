/*
 * Handles a notice that an intercom abonent was deleted. ValidateAndPrepare looks the Id up in
 * IntercomAbonents, and Process removes the entry with that Id.
 */
using Newtonsoft.Json;

using NorraTo.Application.Store;

namespace NorraTo.Application.Services.SynapseService
{
    public class NotifyIntercomAbonentDeleted : NotifyBase
    {
        public string Id { get; private set; }

        public NotifyIntercomAbonentDeleted(string id)
        {
            Id = id;
        }

        public override string ToString()
        {
            string json = JsonConvert.SerializeObject(this);
            return $"{nameof(NotifyIntercomAbonentDeleted)}: {json}";
        }

        internal override void ValidateAndPrepare(DomainStore domainStore)
        {
            // Nothing is stored from the lookup, so Process works from Id alone.
            domainStore.IntercomAbonents.GetById(Id);
        }

        internal override void Process(DomainStore domainStore)
        {
            domainStore.IntercomAbonents.Remove(Id);
        }
    }
}
