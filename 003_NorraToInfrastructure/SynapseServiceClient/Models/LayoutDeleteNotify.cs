using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Параметры удаления макета
	/// </summary>
	public class LayoutDeleteNotify : Notify
	{
		/// <summary>
		/// Параметры удаления макета
		/// </summary>
		public LayoutDeleteNotify() : base() { }
        /// <summary>
        /// Параметры удаления макета
        /// </summary>
        /// <param name="type"> Тип сообщения</param>
        /// <param name="layoutId"> Ид макета</param>
		public LayoutDeleteNotify(string type = null, string layoutId = null)
			 : base(type)
		{
			// A delete carries only the layout Id, not the Layout, so details must be found by
			// that Id.
			LayoutId = layoutId;
        }
		/// <summary>
		/// Ид макета
		/// </summary>
		[JsonProperty(PropertyName = "LayoutId")]
		public string LayoutId { get; set; }
	}
}
