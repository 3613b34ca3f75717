/*
 * Base for the notification models here. It holds only the Type string, which the derived classes
 * serialise alongside their own payload.
 */
using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    public class Notify
    {
        public Notify() { }
        public Notify(string type = default)
        {
            Type = type;
        }

        [JsonProperty(PropertyName = "Type")]
        public string Type { get; set; }
    }
}
