namespace NorraTo.Domain.Models
{
    /// <summary>
    /// ServerConfig uses this one type for both session and device RTP queues. Both values are in
    /// milliseconds.
    /// </summary>
    public class SessionRtpQueueParams
    {
        /// <summary>
        /// Засыпка буфера на старте в миллисекундах
        /// </summary>
        public int RecvDelay { get; set; }

        /// <summary>
        /// Максимальная длина очереди в миллисекундах
        /// </summary>
        public int RecvDelayMax { get; set; }
    }

    /// <summary>
    /// Log folder paths for two servers, numbered 1 and 2.
    /// </summary>
    public class LogShareParams
    {
        /// <summary>
        /// Сетевой путь к папке аудиожурнала сервера 1
        /// </summary>
        public string Server1AudioLogPath { get; set; }
        /// <summary>
        /// Сетевой путь к папке аудиожурнала сервера 2
        /// </summary>
        public string Server2AudioLogPath { get; set; }
        /// <summary>
        /// Сетевой путь к папке журнала операций сервера 1
        /// </summary>
        public string Server1OperationLogPath { get; set; }
        /// <summary>
        /// Сетевой путь к папке журнала операций сервера 2
        /// </summary>
        public string Server2OperationLogPath { get; set; }
    }
}
