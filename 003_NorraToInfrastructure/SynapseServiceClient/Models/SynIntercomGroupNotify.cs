/*
 * Notification pairing the inherited Type string with a full SynIntercomGroup under Info. The
 * parameterless constructor lets the deserialiser fill both.
 */
using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    public class SynIntercomGroupNotify: Notify
    {
        public SynIntercomGroupNotify() {}
        public SynIntercomGroupNotify(string type = default, SynIntercomGroup info = default) : base(type)
        {
            Info = info;
        }

        [JsonProperty(PropertyName = "Info")]
        public SynIntercomGroup Info { get; set; }
    }
}
