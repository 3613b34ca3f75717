/*
 * Aggregate server settings. It holds two RTP port ranges as min and max pairs, and separate
 * receive-queue settings for sessions and devices that share the ServerRtpQueueParams type. It
 * also nests audio log, audio and log-share sections. Every member is nullable and the constructor
 * only assigns, so nothing here checks that a min is below its max or that the two ranges do not
 * overlap.
 */
using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    public class ServerConfig
    {
        public ServerConfig() { }
        /// <summary>
        /// Each max parameter comes before its min, so positional calls must pass RtpPortMax first.
        /// Named arguments avoid swapping a pair.
        /// </summary>
        public ServerConfig(int? rtpPortMax = default, int? rtpPortMin = default, int? sessionRtpPortMax = default, int? sessionRtpPortMin = default, ServerRtpQueueParams sessionRtpQueueParams = default, ServerAudioLogConfig audioLogConfig = default, ServerAudioParams audioParams = default, ServerRtpQueueParams deviceRtpQueueParams = default, LogShareParams logShareParams = default)
        {
            RtpPortMax = rtpPortMax;
            RtpPortMin = rtpPortMin;
            SessionRtpPortMax = sessionRtpPortMax;
            SessionRtpPortMin = sessionRtpPortMin;
            SessionRtpQueueParams = sessionRtpQueueParams;
            AudioLogConfig = audioLogConfig;
            AudioParams = audioParams;
            DeviceRtpQueueParams = deviceRtpQueueParams;
            LogShareParams = logShareParams;
        }

        [JsonProperty(PropertyName = "RtpPortMax")]
        public int? RtpPortMax { get; set; }

        [JsonProperty(PropertyName = "RtpPortMin")]
        public int? RtpPortMin { get; set; }

        [JsonProperty(PropertyName = "SessionRtpPortMax")]
        public int? SessionRtpPortMax { get; set; }

        [JsonProperty(PropertyName = "SessionRtpPortMin")]
        public int? SessionRtpPortMin { get; set; }

        [JsonProperty(PropertyName = "SessionRtpQueueParams")]
        public ServerRtpQueueParams SessionRtpQueueParams { get; set; }

        [JsonProperty(PropertyName = "AudioLogConfig")]
        public ServerAudioLogConfig AudioLogConfig { get; set; }

        [JsonProperty(PropertyName = "AudioParams")]
        public ServerAudioParams AudioParams { get; set; }

        [JsonProperty(PropertyName = "DeviceRtpQueueParams")]
        public ServerRtpQueueParams DeviceRtpQueueParams { get; set; }

        [JsonProperty(PropertyName = "LogShareParams")]
        public LogShareParams LogShareParams { get; set; }
    }
}
