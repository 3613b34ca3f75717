using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Основная информация об абоненте
	/// </summary>
	public class AbonentNotify : Notify
	{
		/// <summary>
		/// Основная информация об абоненте
		/// </summary>
		public AbonentNotify() : base() { }
        /// <summary>
        /// Основная информация об абоненте
        /// </summary>
        /// <param name="type"> Тип сообщения</param>
        /// <param name="info"> Абонент</param>
		public AbonentNotify(string type = null, Abonent info = null)
			 : base(type)
		{
			// The message type goes to the base Notify constructor. Info is kept as given and is
			// null when omitted.
			Info = info;
        }
		/// <summary>
		/// Абонент
		/// </summary>
		[JsonProperty(PropertyName = "Info")]
		public Abonent Info { get; set; }
	}
}
