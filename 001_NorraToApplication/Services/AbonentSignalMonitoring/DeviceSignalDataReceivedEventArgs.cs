/*
 * Carries one parsed DeviceSignalData with the data-received event.
 */
using System;

namespace NorraTo.Application.Services.AbonentSignalMonitoring
{
	public class DeviceSignalDataReceivedEventArgs : EventArgs
	{
		public DeviceSignalDataReceivedEventArgs( DeviceSignalData data )
		{
			DeviceData = data;
		}

		public DeviceSignalData DeviceData { get; }
	}
}
