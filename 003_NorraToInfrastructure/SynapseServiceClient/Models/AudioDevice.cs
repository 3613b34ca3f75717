using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Аудиоустройство
	/// </summary>
	public class AudioDevice
	{
		/// <summary>
		/// Аудиоустройство
		/// </summary>
		public AudioDevice() { }
        /// <summary>
        /// Аудиоустройство
        /// </summary>
        /// <param name="id"> Id</param>
        /// <param name="name"> Имя</param>
        /// <param name="deviceType"> Тип устройства</param>
		public AudioDevice(int? id = default, string name = null, string deviceType = null)
		{
			// Id here is a nullable int, unlike the string Ids of the other models, so an
			// AudioDevice Id cannot be compared directly with an Abonent or Device Id.
			Id = id;
            Name = name;
            DeviceType = deviceType;
        }
		/// <summary>
		/// Id
		/// </summary>
		[JsonProperty(PropertyName = "Id")]
		public int? Id { get; set; }
		/// <summary>
		/// Имя
		/// </summary>
		[JsonProperty(PropertyName = "Name")]
		public string Name { get; set; }
		/// <summary>
		/// Тип устройства
		/// </summary>
		[JsonProperty(PropertyName = "DeviceType")]
		public string DeviceType { get; set; }
	}
}
