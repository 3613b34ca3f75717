using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Версии прошивки устройства
	/// </summary>
	public class DeviceVersion
	{
		/// <summary>
		/// Версии прошивки устройства
		/// </summary>
		public DeviceVersion() { }
        /// <summary>
        /// Версии прошивки устройства
        /// </summary>
        /// <param name="buildVersion"> Версия прошивки ПО</param>
        /// <param name="buildDate"> Дата прошивки ПО</param>
        /// <param name="hardwareFirmware"> Версия прошивки HW</param>
        /// <param name="frontPanelFirmware"> Версия прошивки панели передней панели</param>
		public DeviceVersion(string buildVersion = null, string buildDate = null, string hardwareFirmware = null, string frontPanelFirmware = null)
		{
			// These four fields repeat the version fields of DeviceInfo under the same JSON names.
			// Nothing links the two types, so building one of these does not update a DeviceInfo.
			BuildVersion = buildVersion;
            // BuildDate is held as text and not parsed, so its format is whatever the sender used.
            BuildDate = buildDate;
            HardwareFirmware = hardwareFirmware;
            FrontPanelFirmware = frontPanelFirmware;
        }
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
