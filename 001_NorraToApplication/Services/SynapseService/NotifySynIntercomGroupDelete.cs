/*
 * A notification carrying an intercom group id: ValidateAndPrepare looks the group up in the
 * domain store's SynIntercomGroups, and Process removes it from that collection by the same id.
 */
namespace NorraTo.Application.Services.SynapseService
{
    public class NotifySynIntercomGroupDelete : NotifyBase
    {
        public string Id { get; private set; }
        public NotifySynIntercomGroupDelete(string id)
        {
            this.Id = id;
        }
        public override string ToString()
        {
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(this);
            return "NotifySynIntercomGroupDelete: " +json;
        }
        internal override void ValidateAndPrepare(Application.Store.DomainStore domainStore)
        {
            // The lookup's result is discarded, and nothing on this object changes here.
            domainStore.SynIntercomGroups.GetById(this.Id);
        }
        internal override void Process(Application.Store.DomainStore domainStore)
        {
            domainStore.SynIntercomGroups.Remove(this.Id);
        }
    }
}
