/*
 * JSON model holding two optional sine frequency values. Null marks an absent value, and the
 * constructors leave any value not passed as null.
 */
using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    public class MixerConfig
    {
        public MixerConfig() { }
        public MixerConfig(int? sine1Freq = default, int? sine2Freq = default)
        {
            Sine1Freq = sine1Freq;
            Sine2Freq = sine2Freq;
        }

        [JsonProperty(PropertyName = "Sine1Freq")]
        public int? Sine1Freq { get; set; }

        [JsonProperty(PropertyName = "Sine2Freq")]
        public int? Sine2Freq { get; set; }
    }
}
