/*
 * Group deletion notification. Besides the inherited Type, it carries only the removed group's id,
 * not the full group that SynIntercomGroupNotify sends.
 */
using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    public class SynIntercomGroupDeleteNotify: Notify
    {
        public SynIntercomGroupDeleteNotify() {}
        public SynIntercomGroupDeleteNotify(string type = default, string groupId = default) : base(type)
        {
            GroupId = groupId;
        }

        [JsonProperty(PropertyName = "GroupId")]
        public string GroupId { get; set; }
    }
}
