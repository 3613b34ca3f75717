/*
 * JSON model of one group member entry. It names the member by AbonentId, not Id as
 * SynIntercomAbonent does, plus a Type string.
 */
using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    public class SynIntercomGroupAbonent
    {
        public SynIntercomGroupAbonent() { }
        public SynIntercomGroupAbonent(string abonentId = default, string type = default)
        {
            AbonentId = abonentId;
            Type = type;
        }

        [JsonProperty(PropertyName = "AbonentId")]
        public string AbonentId { get; set; }

        [JsonProperty(PropertyName = "Type")]
        public string Type { get; set; }
    }
}
