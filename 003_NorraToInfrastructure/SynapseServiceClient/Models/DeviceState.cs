using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Состояние устройства
	/// </summary>
	public class DeviceState
	{
		/// <summary>
		/// Состояние устройства
		/// </summary>
		public DeviceState() { }
        /// <summary>
        /// Состояние устройства
        /// </summary>
        /// <param name="state"> Состояние устройства</param>
        /// <param name="ipAddr"> IP-адрес (синхронизации)</param>
        /// <param name="ipAddr2"> IP-адрес (передачи сигнала)</param>
        /// <param name="connectionStateA1"> Состояние члена сети A1</param>
        /// <param name="connectionStateA2"> Состояние члена сети A2</param>
        /// <param name="connectionStateB1"> Состояние члена сети B1</param>
        /// <param name="connectionStateB2"> Состояние члена сети B2</param>
		public DeviceState(string state = null, string ipAddr = null, string ipAddr2 = null, string connectionStateA1 = null, string connectionStateA2 = null, string connectionStateB1 = null, string connectionStateB2 = null)
		{
			// These seven properties have the same names and JSON names as the matching ones on
			// DeviceInfo, but DeviceState does not derive from it. To update a DeviceInfo, values
			// must be copied across field by field.
			State = state;
            // Both addresses are strings, so passing them in the wrong order still compiles.
            // IpAddr is the synchronisation address and IpAddr2 the signal address.
            IpAddr = ipAddr;
            IpAddr2 = ipAddr2;
            ConnectionStateA1 = connectionStateA1;
            ConnectionStateA2 = connectionStateA2;
            ConnectionStateB1 = connectionStateB1;
            ConnectionStateB2 = connectionStateB2;
        }
		/// <summary>
		/// Состояние устройства
		/// </summary>
		[JsonProperty(PropertyName = "State")]
		public string State { get; set; }
		/// <summary>
		/// IP-адрес (синхронизации)
		/// </summary>
		[JsonProperty(PropertyName = "IpAddr")]
		public string IpAddr { get; set; }
		/// <summary>
		/// IP-адрес (передачи сигнала)
		/// </summary>
		[JsonProperty(PropertyName = "IpAddr2")]
		public string IpAddr2 { get; set; }
		/// <summary>
		/// Состояние члена сети A1
		/// </summary>
		[JsonProperty(PropertyName = "ConnectionStateA1")]
		public string ConnectionStateA1 { get; set; }
		/// <summary>
		/// Состояние члена сети A2
		/// </summary>
		[JsonProperty(PropertyName = "ConnectionStateA2")]
		public string ConnectionStateA2 { get; set; }
		/// <summary>
		/// Состояние члена сети B1
		/// </summary>
		[JsonProperty(PropertyName = "ConnectionStateB1")]
		public string ConnectionStateB1 { get; set; }
		/// <summary>
		/// Состояние члена сети B2
		/// </summary>
		[JsonProperty(PropertyName = "ConnectionStateB2")]
		public string ConnectionStateB2 { get; set; }
	}
}
