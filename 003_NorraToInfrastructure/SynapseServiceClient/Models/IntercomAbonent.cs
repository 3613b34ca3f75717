using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Информация связанного с интерком абонента
	/// </summary>
	public class IntercomAbonent
	{
		/// <summary>
		/// Информация связанного с интерком абонента
		/// </summary>
		public IntercomAbonent() { }
        /// <summary>
        /// Информация связанного с интерком абонента
        /// </summary>
        /// <param name="id"> Ид</param>
        /// <param name="name"> Имя</param>
        /// <param name="abonentType"> Тип абонента</param>
        /// <param name="state"> Состояние</param>
		public IntercomAbonent(string id = null, string name = null, string abonentType = null, string state = null)
		{
			// AbonentType and State are free strings; no allowed set of values is enforced here.
			// Code comparing them must match the sender's exact text, including case.
			Id = id;
            Name = name;
            AbonentType = abonentType;
            State = state;
        }
		/// <summary>
		/// Ид
		/// </summary>
		[JsonProperty(PropertyName = "Id")]
		public string Id { get; set; }
		/// <summary>
		/// Имя
		/// </summary>
		[JsonProperty(PropertyName = "Name")]
		public string Name { get; set; }
		/// <summary>
		/// Тип абонента
		/// </summary>
		[JsonProperty(PropertyName = "AbonentType")]
		public string AbonentType { get; set; }
		/// <summary>
		/// Состояние
		/// </summary>
		[JsonProperty(PropertyName = "State")]
		public string State { get; set; }
	}
}
