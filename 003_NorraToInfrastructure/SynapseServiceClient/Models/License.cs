using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Лицензия
	/// </summary>
	public class License
	{
		/// <summary>
		/// Лицензия
		/// </summary>
		public License() { }
        /// <summary>
        /// Лицензия
        /// </summary>
        /// <param name="keyId"> Ид ключа</param>
        /// <param name="copyright"> Авторское право</param>
        /// <param name="licenseInfoItems"> Информация о лицензии</param>
		public License(string keyId = null, string copyright = null, System.Collections.Generic.IList<LicenseInfoItem> licenseInfoItems = null)
		{
			KeyId = keyId;
            Copyright = copyright;
            LicenseInfoItems = licenseInfoItems;
        }
		/// <summary>
		/// Ид ключа
		/// </summary>
		[JsonProperty(PropertyName = "KeyId")]
		public string KeyId { get; set; }
		/// <summary>
		/// Авторское право
		/// </summary>
		[JsonProperty(PropertyName = "Copyright")]
		public string Copyright { get; set; }
		/// <summary>
		/// Информация о лицензии
		/// </summary>
		[JsonProperty(PropertyName = "LicenseInfoItems")]
		public System.Collections.Generic.IList<LicenseInfoItem> LicenseInfoItems { get; set; }
	}
}
