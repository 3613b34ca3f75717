using System;
using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Информация о лицензии
	/// </summary>
	public class LicenseInfoItem
	{
		/// <summary>
		/// Информация о лицензии
		/// </summary>
		public LicenseInfoItem() { }
        /// <summary>
        /// Информация о лицензии
        /// </summary>
        /// <param name="type"> Тип лицензии</param>
        /// <param name="description"> Описание</param>
        /// <param name="value"> Значение</param>
		public LicenseInfoItem(string type = null, string description = null, string value = null)
		{
			// Value is kept as a string whatever Type says. No parsing happens here, so any
			// conversion based on Type is left to the caller.
			Type = type;
            Description = description;
            Value = value;
        }
		/// <summary>
		/// Тип лицензии
		/// </summary>
		[JsonProperty(PropertyName = "Type")]
		public string Type { get; set; }
		/// <summary>
		/// Описание
		/// </summary>
		[JsonProperty(PropertyName = "Description")]
		public string Description { get; set; }
		/// <summary>
		/// Значение
		/// </summary>
		[JsonProperty(PropertyName = "Value")]
		public string Value { get; set; }
	}
}
