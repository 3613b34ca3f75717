using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    /// <summary>
    /// Параметры создания подключения
    /// </summary>
    public class ConnectionCreateNotify : Notify
	{
		/// <summary>
		/// Параметры создания подключения
		/// </summary>
		public ConnectionCreateNotify() : base() { }
        /// <summary>
        /// Параметры создания подключения
        /// </summary>
        /// <param name="type"> Тип сообщения</param>
        /// <param name="info"> Подключение</param>
		public ConnectionCreateNotify(string type = null, Connection info = null)
			 : base(type)
		{
			// Info is the whole Connection object, stored by reference, so changes made to it
			// after construction are visible through this notify.
			Info = info;
        }
		/// <summary>
		/// Подключение
		/// </summary>
		[JsonProperty(PropertyName = "Info")]
		public Connection Info { get; set; }
	}
}
