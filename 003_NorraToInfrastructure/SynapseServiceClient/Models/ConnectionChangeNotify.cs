using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Параметры изменения подключения
	/// </summary>
	public class ConnectionChangeNotify : Notify
	{
		/// <summary>
		/// Параметры изменения подключения
		/// </summary>
		public ConnectionChangeNotify() : base() { }
        /// <summary>
        /// Параметры изменения подключения
        /// </summary>
        /// <param name="type"> Тип сообщения</param>
        /// <param name="info"> Подключение</param>
		public ConnectionChangeNotify(string type = null, Connection info = null)
			 : base(type)
		{
			// Carries the full Connection, the same shape as ConnectionCreateNotify. Only the
			// class tells a change from a create.
			Info = info;
        }
		/// <summary>
		/// Подключение
		/// </summary>
		[JsonProperty(PropertyName = "Info")]
		public Connection Info { get; set; }
	}
}
