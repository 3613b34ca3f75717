/*
 * JSON model of a receive queue's delay and maximum delay, both optional ints. ServerConfig uses
 * it for both its session and device queues.
 */
using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    public class ServerRtpQueueParams
    {
        public ServerRtpQueueParams() { }
        public ServerRtpQueueParams(int? recvDelay = default, int? recvDelayMax = default)
        {
            RecvDelay = recvDelay;
            RecvDelayMax = recvDelayMax;
        }

        [JsonProperty(PropertyName = "RecvDelay")]
        public int? RecvDelay { get; set; }

        [JsonProperty(PropertyName = "RecvDelayMax")]
        public int? RecvDelayMax { get; set; }
    }
}
