using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Устройство
	/// </summary>
	public class Device : DeviceInfo
	{
		/// <summary>
		/// Устройство
		/// </summary>
		public Device() : base() { }
        /// <summary>
        /// Устройство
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
        /// <param name="abonents"> Массив абонентов</param>
		public Device(string id = null, string title = null, string comment = null, bool? enabled = default, int? orderNum = default, string errorMsg = null, string type = null, string state = null, string ipAddr = null, string ipAddr2 = null, string connectionStateA1 = null, string connectionStateA2 = null, string connectionStateB1 = null, string connectionStateB2 = null, string buildVersion = null, string buildDate = null, string hardwareFirmware = null, string frontPanelFirmware = null, System.Collections.Generic.IList<Abonent> abonents = null)
			 : base(id, title, comment, enabled, orderNum, errorMsg, type, state, ipAddr, ipAddr2, connectionStateA1, connectionStateA2, connectionStateB1, connectionStateB2, buildVersion, buildDate, hardwareFirmware, frontPanelFirmware)
		{
			// Abonents is the only field Device adds. The eighteen base arguments are passed by
			// position and almost all are strings, so reordering DeviceInfo's constructor
			// parameters would still compile but put values into the wrong properties. The list is
			// stored by reference and stays null when omitted, which is not the same as an empty
			// list. Because Device derives from DeviceInfo, a Device can be passed where a
			// DeviceInfo is expected.
			Abonents = abonents;
        }
		/// <summary>
		/// Массив абонентов
		/// </summary>
		[JsonProperty(PropertyName = "Abonents")]
		public System.Collections.Generic.IList<Abonent> Abonents { get; set; }
	}
}
