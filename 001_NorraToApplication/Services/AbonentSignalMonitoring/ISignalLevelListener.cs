using System;
using System.Net;
using System.Net.Sockets;

namespace NorraTo.Application.Services.AbonentSignalMonitoring
{
	/// <summary>
	/// Listens on an IP endpoint and delivers device signal records through OnDeviceDataRecieved.
	/// </summary>
	public interface ISignalLevelListener
	{
		event EventHandler<DeviceSignalDataReceivedEventArgs> OnDeviceDataRecieved;

		/// <summary>
		///		Возвращает endPoint, на котором работает
		/// </summary>
		IPEndPoint Start();

		void Stop();
	}
}
