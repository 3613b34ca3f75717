/*
 * JSON model with one optional flag, HasInCall. Null means the body did not state it.
 */
using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    public class SessionData
    {
        public SessionData() { }
        public SessionData(bool? hasInCall = default)
        {
            HasInCall = hasInCall;
        }

        [JsonProperty(PropertyName = "HasInCall")]
        public bool? HasInCall { get; set; }
    }
}
