/*
 * JSON model of four optional audio thresholds, all doubles: overflow level, nominal level,
 * silence audio threshold and silence count threshold. Null marks an absent value. The model
 * checks no range or ordering between them, and fractional values pass through unchanged.
 */
using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    public class ServerAudioParams
    {
        public ServerAudioParams() { }
        public ServerAudioParams(double? levelOverflow = default, double? nominalLevel = default, double? silenceAudioThreshold = default, double? silenceCountThreshold = default)
        {
            LevelOverflow = levelOverflow;
            NominalLevel = nominalLevel;
            SilenceAudioThreshold = silenceAudioThreshold;
            SilenceCountThreshold = silenceCountThreshold;
        }

        [JsonProperty(PropertyName = "LevelOverflow")]
        public double? LevelOverflow { get; set; }

        [JsonProperty(PropertyName = "NominalLevel")]
        public double? NominalLevel { get; set; }

        [JsonProperty(PropertyName = "SilenceAudioThreshold")]
        public double? SilenceAudioThreshold { get; set; }

        [JsonProperty(PropertyName = "SilenceCountThreshold")]
        public double? SilenceCountThreshold { get; set; }
    }
}
