using System;
using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Конфиг файла устройства
	/// </summary>
	public class DeviceConfig
	{
		/// <summary>
		/// Конфиг файла устройства
		/// </summary>
		public DeviceConfig() { }
        /// <summary>
        /// Конфиг файла устройства
        /// </summary>
        /// <param name="id"> Идентификатор</param>
        /// <param name="title"> Название</param>
        /// <param name="comment"> Комментарий</param>
        /// <param name="enabled"> Включено</param>
        /// <param name="orderNum"> Порядковый номер</param>
        /// <param name="errorMsg"> Сообщение об ошибке</param>
        /// <param name="type"> Тип устройства</param>
		public DeviceConfig(string id = null, string title = null, string comment = null, bool? enabled = default, int? orderNum = default, string errorMsg = null, string type = null)
		{
			// The parameters match the first seven of DeviceInfo in the same order and with the
			// same JSON names. DeviceConfig does not derive from DeviceInfo, so it cannot be
			// passed where a DeviceInfo is expected and must be copied field by field.
			Id = id;
            Title = title;
            Comment = comment;
            // Enabled is nullable, so null means the value was not given, not that the device is
            // disabled.
            Enabled = enabled;
            OrderNum = orderNum;
            ErrorMsg = errorMsg;
            Type = type;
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
	}
}
