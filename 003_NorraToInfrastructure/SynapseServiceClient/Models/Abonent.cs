using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Абонент
	/// </summary>
	public class Abonent
	{
		/// <summary>
		/// Абонент
		/// </summary>
		public Abonent() { }
        /// <summary>
        /// Абонент
        /// </summary>
        /// <param name="id"> Ид</param>
        /// <param name="deviceId"> Ид устройства</param>
        /// <param name="audioIoNum"> Индекс для коммутатора аудио</param>
        /// <param name="groupId"> Ид группы</param>
        /// <param name="title"> Название</param>
        /// <param name="alias"> Альтернативное название</param>
        /// <param name="comment"> Примечание</param>
        /// <param name="inGain"> Усиление входа</param>
        /// <param name="outGain"> Усиление выхода</param>
        /// <param name="role"> Роль</param>
        /// <param name="testMode"> Режим тестирования</param>
        /// <param name="available"> Доступен</param>
        /// <param name="orderNum"> Порядковый номер</param>
        /// <param name="showGroup"> Показывать для группы</param>
        /// <param name="showAlias"> Отображать альтернативное название</param>
        /// <param name="enableLogging"> Логгирование включено</param>
        /// <param name="synIntercomAbonents"> Массив привязок IP-сигнала</param>
		public Abonent(string id = null, string deviceId = null, int? audioIoNum = default, string groupId = null, string title = null, string alias = null, string comment = null, double? inGain = default, double? outGain = default, string role = null, string testMode = null, bool? available = default, int? orderNum = default, bool? showGroup = default, bool? showAlias = default, bool? enableLogging = default, System.Collections.Generic.IList<SynIntercomAbonent> synIntercomAbonents = null)
		{
			// Every argument defaults to null. A caller that names only some parameters leaves the
			// rest null. For the nullable value types null means "not given", which is not the
			// same as 0 or false.
			Id = id;
            DeviceId = deviceId;
            AudioIoNum = audioIoNum;
            // GroupId is only a string; nothing here checks that a group with that Id exists.
            GroupId = groupId;
            Title = title;
            Alias = alias;
            Comment = comment;
            // Gains are stored as given with no range or unit check, so 0, negative values and NaN
            // all pass through.
            InGain = inGain;
            OutGain = outGain;
            Role = role;
            TestMode = testMode;
            // Available, ShowGroup, ShowAlias and EnableLogging each have three states: null, true
            // or false. Code reading them must decide what null means instead of treating it as
            // false.
            Available = available;
            OrderNum = orderNum;
            ShowGroup = showGroup;
            ShowAlias = showAlias;
            EnableLogging = enableLogging;
            // The list is assigned by reference, not copied, so later changes to the caller's list
            // show through this property. A null list stays null; it does not become an empty
            // list.
            SynIntercomAbonents = synIntercomAbonents;
        }
		/// <summary>
		/// Ид
		/// </summary>
		[JsonProperty(PropertyName = "Id")]
		public string Id { get; set; }
		/// <summary>
		/// Ид устройства
		/// </summary>
		[JsonProperty(PropertyName = "DeviceId")]
		public string DeviceId { get; set; }
		/// <summary>
		/// Индекс для коммутатора аудио
		/// </summary>
		[JsonProperty(PropertyName = "AudioIoNum")]
		public int? AudioIoNum { get; set; }
		/// <summary>
		/// Ид группы
		/// </summary>
		[JsonProperty(PropertyName = "GroupId")]
		public string GroupId { get; set; }
		/// <summary>
		/// Название
		/// </summary>
		[JsonProperty(PropertyName = "Title")]
		public string Title { get; set; }
		/// <summary>
		/// Альтернативное название
		/// </summary>
		[JsonProperty(PropertyName = "Alias")]
		public string Alias { get; set; }
		/// <summary>
		/// Примечание
		/// </summary>
		[JsonProperty(PropertyName = "Comment")]
		public string Comment { get; set; }
		/// <summary>
		/// Усиление входа
		/// </summary>
		[JsonProperty(PropertyName = "InGain")]
		public double? InGain { get; set; }
		/// <summary>
		/// Усиление выхода
		/// </summary>
		[JsonProperty(PropertyName = "OutGain")]
		public double? OutGain { get; set; }
		/// <summary>
		/// Роль
		/// </summary>
		[JsonProperty(PropertyName = "Role")]
		public string Role { get; set; }
		/// <summary>
		/// Режим тестирования
		/// </summary>
		[JsonProperty(PropertyName = "TestMode")]
		public string TestMode { get; set; }
		/// <summary>
		/// Доступен
		/// </summary>
		[JsonProperty(PropertyName = "Available")]
		public bool? Available { get; set; }
		/// <summary>
		/// Порядковый номер
		/// </summary>
		[JsonProperty(PropertyName = "OrderNum")]
		public int? OrderNum { get; set; }
		/// <summary>
		/// Показывать для группы
		/// </summary>
		[JsonProperty(PropertyName = "ShowGroup")]
		public bool? ShowGroup { get; set; }
		/// <summary>
		/// Отображать альтернативное название
		/// </summary>
		[JsonProperty(PropertyName = "ShowAlias")]
		public bool? ShowAlias { get; set; }
		/// <summary>
		/// Логгирование включено
		/// </summary>
		[JsonProperty(PropertyName = "EnableLogging")]
		public bool? EnableLogging { get; set; }
		/// <summary>
		/// Массив привязок IP-сигнала
		/// </summary>
		[JsonProperty(PropertyName = "SynIntercomAbonents")]
		public System.Collections.Generic.IList<SynIntercomAbonent> SynIntercomAbonents { get; set; }
	}
}
