/*
 * Notification pairing the inherited Type string with a SessionData payload under the Info key.
 */
using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    public class SessionDataNotify: Notify
    {
        public SessionDataNotify() {}
        public SessionDataNotify(string type = default, SessionData info = default) : base(type)
        {
            Info = info;
        }

        [JsonProperty(PropertyName = "Info")]
        public SessionData Info { get; set; }
    }
}
