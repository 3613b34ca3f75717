/*
 * JSON model of an intercom abonent reference: an Id and a Type, both strings that default to
 * null.
 */
using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    public class SynIntercomAbonent
    {
        public SynIntercomAbonent() { }
        public SynIntercomAbonent(string id = default, string type = default)
        {
            Id = id;
            Type = type;
        }

        [JsonProperty(PropertyName = "Id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "Type")]
        public string Type { get; set; }
    }
}
