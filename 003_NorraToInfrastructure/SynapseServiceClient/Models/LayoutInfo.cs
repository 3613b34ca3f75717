using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Макет наименование
	/// </summary>
	public class LayoutInfo
	{
		/// <summary>
		/// Макет наименование
		/// </summary>
		public LayoutInfo() { }
        /// <summary>
        /// Макет наименование
        /// </summary>
        /// <param name="id"> Идентификатор</param>
        /// <param name="title"> Название</param>
		public LayoutInfo(string id = null, string title = null)
		{
			// This is the part of a Layout that names it. Layout.Info holds one, so Id and Title
			// live here, not on Layout.
			Id = id;
            Title = title;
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
	}
}
