/*
 * User deletion notification. Besides the inherited Type, it carries only the removed user's id,
 * not a full User.
 */
using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    public class UserDeleteNotify: Notify
    {
        public UserDeleteNotify() {}
        public UserDeleteNotify(string type = default, string userId = default) : base(type)
        {
            UserId = userId;
        }

        [JsonProperty(PropertyName = "UserId")]
        public string UserId { get; set; }
    }
}
