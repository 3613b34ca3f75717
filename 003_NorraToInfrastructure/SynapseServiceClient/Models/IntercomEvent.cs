using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Информация об интеркомном событии
	/// </summary>
	public class IntercomEvent
	{
		/// <summary>
		/// Информация об интеркомном событии
		/// </summary>
		public IntercomEvent() { }
        /// <summary>
        /// Информация об интеркомном событии
        /// </summary>
        /// <param name="id"> Ид абонента, которого вызывают</param>
        /// <param name="callEvent"> Событие вызова</param>
		public IntercomEvent(string id = null, string callEvent = null)
		{
			// Id names the abonent being called. CallEvent is a free string with no fixed set of
			// values checked here, and either one may be null.
			Id = id;
            CallEvent = callEvent;
        }
		/// <summary>
		/// Ид абонента, которого вызывают
		/// </summary>
		[JsonProperty(PropertyName = "Id")]
		public string Id { get; set; }
		/// <summary>
		/// Событие вызова
		/// </summary>
		[JsonProperty(PropertyName = "CallEvent")]
		public string CallEvent { get; set; }
	}
}
