namespace NorraTo.Infrastructure.SynapseServiceClient
{
    /// <summary>
    /// Настройки подключения к серверу Synapse
    /// </summary>
    public class SynapseClientSettings
    {
        /// <summary>
        /// Адрес Synapse API, например http://127.0.0.1:5080/
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Генерировать уровни сигнала вместо приема их по UDP
        /// </summary>
        public bool UseUdpListenerStub { get; set; }

        /// <summary>
        /// Адрес сервера A пары резервирования
        /// </summary>
        public string RedundancyServerAUrl { get; set; }

        /// <summary>
        /// Адрес сервера B пары резервирования
        /// </summary>
        public string RedundancyServerBUrl { get; set; }
    }
}
