/*
 * JSON model pairing an abonent id with a PflType string. Both are optional and stay null unless
 * given.
 */
using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    public class PflConfig
    {
        public PflConfig() { }
        public PflConfig(string abonentId = default, string pflType = default)
        {
            AbonentId = abonentId;
            PflType = pflType;
        }

        [JsonProperty(PropertyName = "AbonentId")]
        public string AbonentId { get; set; }

        [JsonProperty(PropertyName = "PflType")]
        public string PflType { get; set; }
    }
}
