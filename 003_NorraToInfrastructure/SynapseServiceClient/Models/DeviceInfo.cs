using System;
using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Информация об устройстве
	/// </summary>
	public class DeviceInfo
	{
		/// <summary>
		/// Информация об устройстве
		/// </summary>
		public DeviceInfo() { }
        /// <summary>
        /// Информация об устройстве
        /// </summary>
        /// <param name="id"> Идентификатор</param>
        /// <param name="title"> Название</param>
        /// <param name="comment"> Комментарий</param>
        /// <param name="enabled"> Включено</param>
        /// <param name="orderNum"> Порядковый номер</param>
        /// <param name="errorMsg"> Сообщение об ошибке</param>
        /// <param name="type"> Тип устройства</param>
        /// <param name="state"> Состояние устройства</param>
        /// <param name="ipAddr"> IP-адрес (синхронизации)</param>
        /// <param name="ipAddr2"> IP-адрес (передачи сигнала)</param>
        /// <param name="connectionStateA1"> Состояние члена сети A1</param>
        /// <param name="connectionStateA2"> Состояние члена сети A2</param>
        /// <param name="connectionStateB1"> Состояние члена сети B1</param>
        /// <param name="connectionStateB2"> Состояние члена сети B2</param>
        /// <param name="buildVersion"> Версия прошивки ПО</param>
        /// <param name="buildDate"> Дата прошивки ПО</param>
        /// <param name="hardwareFirmware"> Версия прошивки HW</param>
        /// <param name="frontPanelFirmware"> Версия прошивки панели передней панели</param>
		public DeviceInfo(string id = null, string title = null, string comment = null, bool? enabled = default, int? orderNum = default, string errorMsg = null, string type = null, string state = null, string ipAddr = null, string ipAddr2 = null, string connectionStateA1 = null, string connectionStateA2 = null, string connectionStateB1 = null, string connectionStateB2 = null, string buildVersion = null, string buildDate = null, string hardwareFirmware = null, string frontPanelFirmware = null)
		{
			// Device relies on this parameter order, because its base call passes all eighteen
			// values by position. Most are strings, so a reordering would compile and silently
			// move values between properties. No defaults are applied, so omitted arguments leave
			// properties null.
			Id = id;
            Title = title;
            Comment = comment;
            // Enabled and OrderNum are nullable. Null means not given and must not be read as
            // false or 0.
            Enabled = enabled;
            OrderNum = orderNum;
            ErrorMsg = errorMsg;
            Type = type;
            // State and the four connection states are free strings; no set of allowed values is
            // enforced here.
            State = state;
            // IpAddr and IpAddr2 are kept as text, not parsed or validated, so an empty or
            // malformed address is stored as given. Both are strings, so swapping the two
            // arguments still compiles.
            IpAddr = ipAddr;
            IpAddr2 = ipAddr2;
            // These four states share their names and JSON names with DeviceState, but the two
            // types are not linked and values must be copied between them.
            ConnectionStateA1 = connectionStateA1;
            ConnectionStateA2 = connectionStateA2;
            ConnectionStateB1 = connectionStateB1;
            ConnectionStateB2 = connectionStateB2;
            // The four version fields match DeviceVersion by name. BuildDate is a string and is
            // not parsed as a date here.
            BuildVersion = buildVersion;
            BuildDate = buildDate;
            HardwareFirmware = hardwareFirmware;
            FrontPanelFirmware = frontPanelFirmware;
        }
		/// <summary>
		/// Идентификатор
		/// </summary>
		[JsonProperty(PropertyName = "Id")]
		public string Id { get; set; }
		/// <summary>
		/// Название
		/// </summary>
		[JsonProperty(PropertyName = "Title")]
		public string Title { get; set; }
		/// <summary>
		/// Комментарий
		/// </summary>
		[JsonProperty(PropertyName = "Comment")]
		public string Comment { get; set; }
		/// <summary>
		/// Включено
		/// </summary>
		[JsonProperty(PropertyName = "Enabled")]
		public bool? Enabled { get; set; }
		/// <summary>
		/// Порядковый номер
		/// </summary>
		[JsonProperty(PropertyName = "OrderNum")]
		public int? OrderNum { get; set; }
		/// <summary>
		/// Сообщение об ошибке
		/// </summary>
		[JsonProperty(PropertyName = "ErrorMsg")]
		public string ErrorMsg { get; set; }
		/// <summary>
		/// Тип устройства
		/// </summary>
		[JsonProperty(PropertyName = "Type")]
		public string Type { get; set; }
		/// <summary>
		/// Состояние устройства
		/// </summary>
		[JsonProperty(PropertyName = "State")]
		public string State { get; set; }
		/// <summary>
		/// IP-адрес (синхронизации)
		/// </summary>
		[JsonProperty(PropertyName = "IpAddr")]
		public string IpAddr { get; set; }
		/// <summary>
		/// IP-адрес (передачи сигнала)
		/// </summary>
		[JsonProperty(PropertyName = "IpAddr2")]
		public string IpAddr2 { get; set; }
		/// <summary>
		/// Состояние члена сети A1
		/// </summary>
		[JsonProperty(PropertyName = "ConnectionStateA1")]
		public string ConnectionStateA1 { get; set; }
		/// <summary>
		/// Состояние члена сети A2
		/// </summary>
		[JsonProperty(PropertyName = "ConnectionStateA2")]
		public string ConnectionStateA2 { get; set; }
		/// <summary>
		/// Состояние члена сети B1
		/// </summary>
		[JsonProperty(PropertyName = "ConnectionStateB1")]
		public string ConnectionStateB1 { get; set; }
		/// <summary>
		/// Состояние члена сети B2
		/// </summary>
		[JsonProperty(PropertyName = "ConnectionStateB2")]
		public string ConnectionStateB2 { get; set; }
		/// <summary>
		/// Версия прошивки ПО
		/// </summary>
		[JsonProperty(PropertyName = "BuildVersion")]
		public string BuildVersion { get; set; }
		/// <summary>
		/// Дата прошивки ПО
		/// </summary>
		[JsonProperty(PropertyName = "BuildDate")]
		public string BuildDate { get; set; }
		/// <summary>
		/// Версия прошивки HW
		/// </summary>
		[JsonProperty(PropertyName = "HardwareFirmware")]
		public string HardwareFirmware { get; set; }
		/// <summary>
		/// Версия прошивки панели передней панели
		/// </summary>
		[JsonProperty(PropertyName = "FrontPanelFirmware")]
		public string FrontPanelFirmware { get; set; }
	}
}
