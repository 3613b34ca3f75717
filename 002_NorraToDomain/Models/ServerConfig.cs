namespace NorraTo.Domain.Models
{
    /// <summary>
    /// Серверный конфиг
    /// </summary>
    public class ServerConfig
    {
        /// <summary>
        /// Максимальный порт для RTP в направлении сервера
        /// </summary>
        public int RtpPortMax { get; set; }

        /// <summary>
        /// Минимальный порт для RTP в направлении сервера
        /// </summary>
        public int RtpPortMin { get; set; }

        /// <summary>
        /// Максимальный порт для RTP сессий сервера
        /// </summary>
        public int SessionRtpPortMax { get; set; }

        /// <summary>
        /// Минимальный порт для RTP сессий сервера
        /// </summary>
        public int SessionRtpPortMin { get; set; }

        /// <summary>
        /// Параметры синхронизации сессий RTP к серверу
        /// </summary>
        public SessionRtpQueueParams SessionRtpQueueParams { get; set; }

        /// <summary>
        /// Параметры синхронизации устройств RTP к серверу
        /// </summary>
        public SessionRtpQueueParams DeviceRtpQueueParams { get; set; }

        /// <summary>
        /// Network paths to the audio and operation log folders of both servers.
        /// </summary>
        public LogShareParams ShareParams { get; set; }
        /// <summary>
        /// Audio journal block size, file duration, path, retention and time zone choice.
        /// </summary>
        public AudioLogConfig AudioLogConf { get; set; }

        /// <summary>
        /// Overflow, nominal level and silence thresholds.
        /// </summary>
        public AudioParams AudioParams { get; set; }
    }
}
