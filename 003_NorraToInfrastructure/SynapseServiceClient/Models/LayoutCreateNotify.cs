using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Параметры создания нового макета
	/// </summary>
	public class LayoutCreateNotify : Notify
	{
		/// <summary>
		/// Параметры создания нового макета
		/// </summary>
		public LayoutCreateNotify() : base() { }
        /// <summary>
        /// Параметры создания нового макета
        /// </summary>
        /// <param name="type"> Тип сообщения</param>
        /// <param name="info"> Макет</param>
		public LayoutCreateNotify(string type = null, Layout info = null)
			 : base(type)
		{
			// The Layout and its id lists are stored by reference, so later edits to them show
			// through Info.
			Info = info;
        }
		/// <summary>
		/// Макет
		/// </summary>
		[JsonProperty(PropertyName = "Info")]
		public Layout Info { get; set; }
	}
}
