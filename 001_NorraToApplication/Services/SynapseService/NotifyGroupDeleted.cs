/*
 * Handles a notice that a group was deleted. ValidateAndPrepare looks its Id up in the store's
 * Groups, and Process removes it from there.
 */
using Newtonsoft.Json;

using NorraTo.Application.Store;

namespace NorraTo.Application.Services.SynapseService
{
    public class NotifyGroupDeleted : NotifyBase
    {
        public string Id { get; private set; }

        public NotifyGroupDeleted(string id)
        {
            this.Id = id;
        }

        public override string ToString()
        {
            string json = JsonConvert.SerializeObject(this);
            return $"{nameof(NotifyGroupDeleted)}: {json}";
        }

        internal override void ValidateAndPrepare(DomainStore domainStore)
        {
            // The returned group is not used, and this step keeps no state for Process.
            domainStore.Groups.GetById(Id);
        }

        internal override void Process(DomainStore domainStore)
        {
            domainStore.Groups.Remove(Id);
        }
    }
}
