/*
 * Notification pairing the inherited Type string with a newly created User under the Info key.
 */
using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    public class UserCreateNotify: Notify
    {
        public UserCreateNotify() {}
        public UserCreateNotify(string type = default, User info = default) : base(type)
        {
            Info = info;
        }

        [JsonProperty(PropertyName = "Info")]
        public User Info { get; set; }
    }
}
