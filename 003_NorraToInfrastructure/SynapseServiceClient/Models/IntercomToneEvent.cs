using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Информация об тональном событии на IP-сигнале
	/// </summary>
	public class IntercomToneEvent
	{
		/// <summary>
		/// Информация об тональном событии на IP-сигнале
		/// </summary>
		public IntercomToneEvent() { }
		/// <summary>
		/// Состояние события: true, пока событие длится, и false, когда оно прекращается.
		/// </summary>
		[JsonProperty(PropertyName = "State")]
		public bool State { get; set; }
	}
}
