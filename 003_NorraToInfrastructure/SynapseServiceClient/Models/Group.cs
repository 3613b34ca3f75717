using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Группа
	/// </summary>
	public class Group
	{
		/// <summary>
		/// Группа
		/// </summary>
		public Group() { }
        /// <summary>
        /// Группа
        /// </summary>
        /// <param name="id"> Ид</param>
        /// <param name="name"> Название</param>
        /// <param name="color"> Цвет</param>
		public Group(string id = null, string name = null, int? color = default)
		{
			// Color is a nullable int with no range check here. Null means no colour was given,
			// which is not the same as 0.
			Id = id;
            Name = name;
            Color = color;
        }
		/// <summary>
		/// Ид
		/// </summary>
		[JsonProperty(PropertyName = "Id")]
		public string Id { get; set; }
		/// <summary>
		/// Название
		/// </summary>
		[JsonProperty(PropertyName = "Name")]
		public string Name { get; set; }
		/// <summary>
		/// Цвет
		/// </summary>
		[JsonProperty(PropertyName = "Color")]
		public int? Color { get; set; }
	}
}
