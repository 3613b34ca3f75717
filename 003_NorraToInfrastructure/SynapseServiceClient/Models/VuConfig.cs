/*
 * JSON model of an optional endpoint: an enabled flag, an IP string and a port, each nullable.
 * Nothing here validates the address format or the port range.
 */
using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    public class VuConfig
    {
        public VuConfig() { }
        public VuConfig(bool? enabled = default, string ip = default, int? port = default)
        {
            Enabled = enabled;
            Ip = ip;
            Port = port;
        }

        [JsonProperty(PropertyName = "Enabled")]
        public bool? Enabled { get; set; }

        [JsonProperty(PropertyName = "Ip")]
        public string Ip { get; set; }

        [JsonProperty(PropertyName = "Port")]
        public int? Port { get; set; }
    }
}
