using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Параметры ошибки
	/// </summary>
	public class ErrorNotify : Notify
	{
		/// <summary>
		/// Параметры ошибки
		/// </summary>
		public ErrorNotify() : base() { }
        /// <summary>
        /// Параметры ошибки
        /// </summary>
        /// <param name="type"> Тип сообщения</param>
        /// <param name="description"> Описание ошибки</param>
		public ErrorNotify(string type = null, string description = null)
			 : base(type)
		{
			// This class adds only the Description text to what Notify holds. The text is
			// free-form and is null when omitted.
			Description = description;
        }
		/// <summary>
		/// Описание ошибки
		/// </summary>
		[JsonProperty(PropertyName = "Description")]
		public string Description { get; set; }
	}
}
