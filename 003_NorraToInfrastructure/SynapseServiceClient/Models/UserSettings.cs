/*
 * JSON model with one optional RingtoneEnabled flag. Null means the setting was not given.
 */
using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    public class UserSettings
    {
        public UserSettings() { }
        public UserSettings(bool? ringtoneEnabled = default)
        {
            RingtoneEnabled = ringtoneEnabled;
        }

        [JsonProperty(PropertyName = "RingtoneEnabled")]
        public bool? RingtoneEnabled { get; set; }
    }
}
