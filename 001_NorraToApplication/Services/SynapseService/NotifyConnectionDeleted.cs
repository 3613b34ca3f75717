/*
 * Handles a notice that a connection was deleted. ValidateAndPrepare finds the Communication with
 * the given Id among the abonents and keeps it in a field. Process then disconnects that
 * Communication, so ValidateAndPrepare must run first.
 */
using System.Linq;

using Newtonsoft.Json;

using NorraTo.Application.Store;
using NorraTo.Domain.Models;

namespace NorraTo.Application.Services.SynapseService
{
    public class NotifyConnectionDeleted : NotifyBase
    {
        private Communication _communication;

        public string Id { get; private set; }

        public NotifyConnectionDeleted(string id)
        {
            this.Id = id;
        }

        public override string ToString()
        {
            string json = JsonConvert.SerializeObject(this);
            return $"{nameof(NotifyConnectionDeleted)}: {json}";
        }

        internal override void ValidateAndPrepare(DomainStore domainStore)
        {
            // Takes the first match. If Id is null, abonents with no Communication also match and
            // yield null, which the check below rejects.
            this._communication = domainStore.Abonents
                .Where(x => x.Communication?.Id == Id)
                .Select(x => x.Communication)
                .FirstOrDefault();

            if (this._communication == null)
            {
                throw new System.Exception($"Не обнаружено соединение с идентификатором {Id}");
            }
        }

        internal override void Process(DomainStore domainStore)
        {
            // Uses the field set by ValidateAndPrepare; it is still null if that step never ran.
            _communication.Disconnect();
        }
    }
}
