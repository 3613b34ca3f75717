using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Параметры удаления устройства
	/// </summary>
	public class DeviceDeletedNotify : Notify
	{
		/// <summary>
		/// Параметры удаления устройства
		/// </summary>
		public DeviceDeletedNotify() : base() { }
        /// <summary>
        /// Параметры удаления устройства
        /// </summary>
        /// <param name="type"> Тип сообщения</param>
        /// <param name="deviceId"> Ид устройства</param>
		public DeviceDeletedNotify(string type = null, string deviceId = null)
			 : base(type)
		{
			// Only the Id is carried. The device's details and its abonents are not part of this
			// message and must be found by that Id.
			DeviceId = deviceId;
        }
		/// <summary>
		/// Ид устройства
		/// </summary>
		[JsonProperty(PropertyName = "DeviceId")]
		public string DeviceId { get; set; }
	}
}
