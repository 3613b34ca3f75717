using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Параметры изменения макета
	/// </summary>
	public class LayoutChangeNotify : Notify
	{
		/// <summary>
		/// Параметры изменения макета
		/// </summary>
		public LayoutChangeNotify() : base() { }
        /// <summary>
        /// Параметры изменения макета
        /// </summary>
        /// <param name="type"> Тип сообщения</param>
        /// <param name="info"> Макет</param>
		public LayoutChangeNotify(string type = null, Layout info = null)
			 : base(type)
		{
			// Carries the full Layout, the same shape as LayoutCreateNotify. Only the class tells
			// a change from a creation.
			Info = info;
        }
		/// <summary>
		/// Макет
		/// </summary>
		[JsonProperty(PropertyName = "Info")]
		public Layout Info { get; set; }
	}
}
