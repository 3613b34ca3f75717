using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Параметры общих папок для логов
	/// </summary>
	public class LogShareParams
	{
		/// <summary>
		/// Параметры общих папок для логов
		/// </summary>
		public LogShareParams() { }
        /// <summary>
        /// Параметры общих папок для логов
        /// </summary>
        /// <param name="server1AudioLogPath"> Путь к общей папке для Logger1</param>
        /// <param name="server2AudioLogPath"> Путь к общей папке для Logger2</param>
        /// <param name="server1OperationLogPath"> Путь к общей папке для логов операций Logger1</param>
        /// <param name="server2OperationLogPath"> Путь к общей папке для логов операций Logger2</param>
		public LogShareParams(string server1AudioLogPath = null, string server2AudioLogPath = null, string server1OperationLogPath = null, string server2OperationLogPath = null)
		{
			// Audio and operation logs each have a path for Logger1 and one for Logger2. All four
			// are strings, so only argument order keeps them apart, and a swap still compiles.
			Server1AudioLogPath = server1AudioLogPath;
            Server2AudioLogPath = server2AudioLogPath;
            // Paths are stored as given and are not checked for existence or format. Any of them
            // is null when omitted.
            Server1OperationLogPath = server1OperationLogPath;
            Server2OperationLogPath = server2OperationLogPath;
        }
		/// <summary>
		/// Путь к общей папке для Logger1
		/// </summary>
		[JsonProperty(PropertyName = "Server1AudioLogPath")]
		public string Server1AudioLogPath { get; set; }
		/// <summary>
		/// Путь к общей папке для Logger2
		/// </summary>
		[JsonProperty(PropertyName = "Server2AudioLogPath")]
		public string Server2AudioLogPath { get; set; }
		/// <summary>
		/// Путь к общей папке для логов операций Logger1
		/// </summary>
		[JsonProperty(PropertyName = "Server1OperationLogPath")]
		public string Server1OperationLogPath { get; set; }
		/// <summary>
		/// Путь к общей папке для логов операций Logger2
		/// </summary>
		[JsonProperty(PropertyName = "Server2OperationLogPath")]
		public string Server2OperationLogPath { get; set; }
	}
}
