/*
 * Notification that pairs the Type string from Notify with a MixerConfig payload under Info. The
 * parameterless constructor lets the deserialiser fill both.
 */
using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    public class MixerConfigChangeNotify: Notify
    {
        public MixerConfigChangeNotify() {}
        public MixerConfigChangeNotify(string type = default, MixerConfig info = default) : base(type)
        {
            Info = info;
        }

        [JsonProperty(PropertyName = "Info")]
        public MixerConfig Info { get; set; }
    }
}
