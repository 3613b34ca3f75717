using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Параметры обновления списка интеркомных абонентов
	/// </summary>
	public class IntercomAbonentNotify : Notify
	{
		/// <summary>
		/// Параметры обновления списка интеркомных абонентов
		/// </summary>
		public IntercomAbonentNotify() : base() { }
        /// <summary>
        /// Параметры обновления списка интеркомных абонентов
        /// </summary>
        /// <param name="type"> Тип сообщения</param>
        /// <param name="abonent"> Интеркомный абонент</param>
		public IntercomAbonentNotify(string type = null, IntercomAbonent abonent = null)
			 : base(type)
		{
			// Unlike the other notifies, the payload property is named Abonent, not Info, and that
			// name is also its JSON name.
			Abonent = abonent;
        }
		/// <summary>
		/// Интеркомный абонент
		/// </summary>
		[JsonProperty(PropertyName = "Abonent")]
		public IntercomAbonent Abonent { get; set; }
	}
}
