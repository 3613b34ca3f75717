/*
 * Default signal monitoring settings: update rate, level fade per second, and an IP address and
 * port.
 */
namespace NorraTo.Application.Services.AbonentSignalMonitoring
{
	public class SignalMonitoringSettings
	{
		public int UpdateFrequence { get; set; } = 10;

		public double SignalLevelFadePerSecond { get; set; } = 20;

		public string IpAddr { get; set; } = "127.0.0.1";
		public int Port { get; set; } = 65530;
	}
}
