/*
 * A notification carrying a board id: ValidateAndPrepare looks that board up in the domain store,
 * and Process removes it from the store's boards by the same id.
 */
namespace NorraTo.Application.Services.SynapseService
{
    public class NotifyBoardDeleted: NotifyBase
    {
        public string Id { get; private set; }

        public NotifyBoardDeleted(string id)
        {
            this.Id = id;
        }

        public override string ToString()
        {
            // Json.NET serializes the object, including Id, so the id appears as JSON after the
            // type label.
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(this);
            return "NotifyBoardDeleted: " + json;
        }
        internal override void ValidateAndPrepare(Application.Store.DomainStore domainStore)
        {
            domainStore.Boards.GetById(this.Id);
        }
        internal override void Process(Application.Store.DomainStore domainStore)
        {
            domainStore.Boards.Remove(this.Id);
        }
    }
}
