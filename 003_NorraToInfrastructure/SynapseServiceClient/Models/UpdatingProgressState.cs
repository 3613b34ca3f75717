/*
 * JSON model of one device's progress report. Progress is a string, so any numeric value must be
 * parsed by whoever reads it.
 */
using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    public class UpdatingProgressState
    {
        public UpdatingProgressState() { }
        public UpdatingProgressState(string deviceId = default, string progress = default)
        {
            DeviceId = deviceId;
            Progress = progress;
        }

        [JsonProperty(PropertyName = "DeviceId")]
        public string DeviceId { get; set; }

        [JsonProperty(PropertyName = "Progress")]
        public string Progress { get; set; }
    }
}
