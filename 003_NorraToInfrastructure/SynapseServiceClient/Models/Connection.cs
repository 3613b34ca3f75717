using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Подключение между абонентами
	/// </summary>
	public class Connection
	{
		/// <summary>
		/// Подключение между абонентами
		/// </summary>
		public Connection() { }
        /// <summary>
        /// Подключение между абонентами
        /// </summary>
        /// <param name="id"> Ид</param>
        /// <param name="masterAbonent"> Ид мастер-абонента</param>
        /// <param name="blocked"> Блокировка состояния</param>
        /// <param name="abonents"> Список абонентов, исключая мастера</param>
        /// <param name="userCreated"> Пользователь, создавший подключение</param>
        /// <param name="dateCreated"> Дата создания подключения</param>
		public Connection(string id = null, string masterAbonent = null, bool? blocked = default, System.Collections.Generic.IList<string> abonents = null, string userCreated = null, string dateCreated = null)
		{
			// Abonents lists the other members only. The constructor does not check that
			// MasterAbonent is absent from it or that its entries are unique.
			Id = id;
            MasterAbonent = masterAbonent;
            // Blocked is nullable, so null means the value was not given, not that the connection
            // is unblocked.
            Blocked = blocked;
            Abonents = abonents;
            UserCreated = userCreated;
            // DateCreated is kept as a raw string with no date parsing or format check, so
            // comparing or sorting it needs an explicit parse first.
            DateCreated = dateCreated;
        }
		/// <summary>
		/// Ид
		/// </summary>
		[JsonProperty(PropertyName = "Id")]
		public string Id { get; set; }
		/// <summary>
		/// Ид мастер-абонента
		/// </summary>
		[JsonProperty(PropertyName = "MasterAbonent")]
		public string MasterAbonent { get; set; }
		/// <summary>
		/// Блокировка состояния
		/// </summary>
		[JsonProperty(PropertyName = "Blocked")]
		public bool? Blocked { get; set; }
		/// <summary>
		/// Список абонентов, исключая мастера
		/// </summary>
		[JsonProperty(PropertyName = "Abonents")]
		public System.Collections.Generic.IList<string> Abonents { get; set; }
		/// <summary>
		/// Пользователь, создавший подключение
		/// </summary>
		[JsonProperty(PropertyName = "UserCreated")]
		public string UserCreated { get; set; }
		/// <summary>
		/// Дата создания подключения
		/// </summary>
		[JsonProperty(PropertyName = "DateCreated")]
		public string DateCreated { get; set; }
	}
}
