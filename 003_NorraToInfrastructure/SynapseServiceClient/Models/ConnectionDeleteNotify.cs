using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Параметры удаления подключения
	/// </summary>
	public class ConnectionDeleteNotify : Notify
	{
		/// <summary>
		/// Параметры удаления подключения
		/// </summary>
		public ConnectionDeleteNotify() : base() { }
        /// <summary>
        /// Параметры удаления подключения
        /// </summary>
        /// <param name="type"> Тип сообщения</param>
        /// <param name="connectionId"> Ид подключения</param>
		public ConnectionDeleteNotify(string type = null, string connectionId = null)
			 : base(type)
		{
			// A delete carries only the Connection Id, not the Connection, so a receiver must look
			// up what it is removing by that Id.
			ConnectionId = connectionId;
        }
		/// <summary>
		/// Ид подключения
		/// </summary>
		[JsonProperty(PropertyName = "ConnectionId")]
		public string ConnectionId { get; set; }
	}
}
