/*
 * JSON model of audio logging settings: a block size, a file duration, a storage path, a retention
 * period and a local-time flag. The names give the units: milliseconds, minutes and days. Every
 * field is nullable, so null marks a value the body leaves out.
 */
using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    public class ServerAudioLogConfig
    {
        public ServerAudioLogConfig() { }
        public ServerAudioLogConfig(int? blockSizeMs = default, int? fileDurationMin = default, string path = default, int? retentionDays = default, bool? useLocalTime = default)
        {
            BlockSizeMs = blockSizeMs;
            FileDurationMin = fileDurationMin;
            Path = path;
            RetentionDays = retentionDays;
            UseLocalTime = useLocalTime;
        }

        [JsonProperty(PropertyName = "BlockSizeMs")]
        public int? BlockSizeMs { get; set; }

        [JsonProperty(PropertyName = "FileDurationMin")]
        public int? FileDurationMin { get; set; }

        [JsonProperty(PropertyName = "Path")]
        public string Path { get; set; }

        [JsonProperty(PropertyName = "RetentionDays")]
        public int? RetentionDays { get; set; }

        [JsonProperty(PropertyName = "UseLocalTime")]
        public bool? UseLocalTime { get; set; }
    }
}
