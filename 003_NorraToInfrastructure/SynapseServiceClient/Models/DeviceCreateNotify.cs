using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Параметры создания нового устройства
	/// </summary>
	public class DeviceCreateNotify : Notify
	{
		/// <summary>
		/// Параметры создания нового устройства
		/// </summary>
		public DeviceCreateNotify() : base() { }
        /// <summary>
        /// Параметры создания нового устройства
        /// </summary>
        /// <param name="type"> Тип сообщения</param>
        /// <param name="info"> Устройство</param>
		public DeviceCreateNotify(string type = null, Device info = null)
			 : base(type)
		{
			// Unlike DeviceChangeNotify, this carries a full Device, so the new device's Abonents
			// list can arrive together with it.
			Info = info;
        }
		/// <summary>
		/// Устройство
		/// </summary>
		[JsonProperty(PropertyName = "Info")]
		public Device Info { get; set; }
	}
}
