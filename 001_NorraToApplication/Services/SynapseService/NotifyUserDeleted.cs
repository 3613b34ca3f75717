/*
 * Handles a notice that a user was deleted. ValidateAndPrepare looks the Id up in the store's
 * Users and discards the result, and Process removes the user with that Id.
 */
using NorraTo.Application.Store;

namespace NorraTo.Application.Services.SynapseService
{
    public class NotifyUserDeleted : NotifyBase
    {
        public string Id { get; private set; }

        public NotifyUserDeleted(string id)
        {
            this.Id = id;
        }

        internal override void ValidateAndPrepare(DomainStore domainStore)
        {
            domainStore.Users.GetById(this.Id);
        }

        internal override void Process(DomainStore domainStore)
        {
            domainStore.Users.Remove(this.Id);
        }
    }
}
