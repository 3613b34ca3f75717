/*
 * JSON model holding a single Version string, which stays null when not supplied.
 */
using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    public class UpdatingDeviceVersion
    {
        public UpdatingDeviceVersion() { }
        public UpdatingDeviceVersion(string version = default)
        {
            Version = version;
        }

        [JsonProperty(PropertyName = "Version")]
        public string Version { get; set; }
    }
}
