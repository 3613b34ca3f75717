using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Параметры изменения устройства
	/// </summary>
	public class DeviceChangeNotify : Notify
	{
		/// <summary>
		/// Параметры изменения устройства
		/// </summary>
		public DeviceChangeNotify() : base() { }
        /// <summary>
        /// Параметры изменения устройства
        /// </summary>
        /// <param name="type"> Тип сообщения</param>
        /// <param name="info"> Устройство</param>
		public DeviceChangeNotify(string type = null, DeviceInfo info = null)
			 : base(type)
		{
			// Info is typed as DeviceInfo, not Device, so the Abonents list that Device adds
			// cannot be reached through this property without a cast.
			Info = info;
        }
		/// <summary>
		/// Устройство
		/// </summary>
		[JsonProperty(PropertyName = "Info")]
		public DeviceInfo Info { get; set; }
	}
}
