/*
 * Notification pairing the inherited Type string with a changed User under the Info key.
 */
using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    public class UserChangeNotify: Notify
    {
        public UserChangeNotify() {}
        public UserChangeNotify(string type = default, User info = default) : base(type)
        {
            Info = info;
        }

        [JsonProperty(PropertyName = "Info")]
        public User Info { get; set; }
    }
}
