/*
 * Notification carrying a device's full state. ValidateAndPrepare looks up the device by Id, and
 * Process then writes every field to it inside one scope opened by Changed.StartAccamulate. When
 * the Enabled flag flips, the devices substore also raises Added or Deleted for this device.
 */
using Newtonsoft.Json;
using NorraTo.Application.Store;
using NorraTo.Domain.Models;

namespace NorraTo.Application.Services.SynapseService
{
	/// <summary>
	/// Событие от устройства - изменицлось состояние устройства
	/// </summary>
	public class NotifyDeviceChanged : NotifyBase
	{
		public string Id { get; private set; }
		public string Title { get; private set; }
		public string Comment { get; private set; }
		public bool Enabled { get; private set; }
		public DeviceState State { get; private set; }
		public int OrderNumber { get; private set; }
		public string IpAddr { get; private set; }
		public string IpAddr2 { get; private set; }
		public DeviceState ConnectionStateA1 { get; private set; }
		public DeviceState ConnectionStateA2 { get; private set; }
		public DeviceState ConnectionStateB1 { get; private set; }
		public DeviceState ConnectionStateB2 { get; private set; }
		public string SoftwareVersion { get; private set; }
		public string HardwareFirmware { get; private set; }
		public string FrontPanelFirmware { get; private set; }
		public string ErrorMsg { get; private set; }

		private Device _device;

		public NotifyDeviceChanged(string id, string title, string comment, bool enabled, 
			DeviceState state, int orderNumber, string ipAddr, string ipAddr2, string softwareVersion = null,
			string hardwareFirmware = null, string frontPanelFirmware = null,
			DeviceState connectionStateA1 = DeviceState.Unknown,
			DeviceState connectionStateA2 = DeviceState.Unknown,
			DeviceState connectionStateB1 = DeviceState.Unknown,
			DeviceState connectionStateB2 = DeviceState.Unknown,
			string errorMsg = null
			)
		{
			Id = id;
			Title = title;
			Comment = comment;
			Enabled = enabled;
			State = state;
			OrderNumber = orderNumber;
			IpAddr = ipAddr;
			IpAddr2 = ipAddr2;
			SoftwareVersion = softwareVersion;
			HardwareFirmware = hardwareFirmware;
			FrontPanelFirmware = frontPanelFirmware;
			ConnectionStateA1 = connectionStateA1;
			ConnectionStateA2 = connectionStateA2;
			ConnectionStateB1 = connectionStateB1;
			ConnectionStateB2 = connectionStateB2;
			ErrorMsg = errorMsg;
		}

		public override string ToString()
		{
			var str = JsonConvert.SerializeObject(this);
			return $"NotifyDeviceChanged: {str}";
		}

		internal override void ValidateAndPrepare(DomainStore domainStore)
		{
			// Process depends on this lookup, so it must not be called without it.
			_device = domainStore.Devices.GetById(Id, false);
		}

		internal override void Process(DomainStore domainStore)
		{
			// The using block disposes the accumulation scope even if one of the change calls
			// throws.
			using (_device.Changed.StartAccamulate())
			{
				_device.Update(Title, Comment);
				_device.ChangeState(State);
				_device.ChangeIP(IpAddr, IpAddr2);
				_device.ChangeOrder(OrderNumber);
				_device.ChangeVersion(SoftwareVersion, HardwareFirmware, FrontPanelFirmware);
				_device.ChangeConnectionState(ConnectionStateA1, ConnectionStateA2, 
					ConnectionStateB1, ConnectionStateB2);
				_device.ChangeErrorMsg(ErrorMsg);
				// The previous value is captured before ChangeEnable so a transition can be
				// detected; for example, false to true raises Added, and true to false raises
				// Deleted.
				var enabled = _device.Enabled;
				_device.ChangeEnable(this.Enabled);
				// No substore event is raised when the flag is unchanged.
				if (enabled != Enabled)
				{
					if (Enabled)
					{
						//если устройство стало включено, то
						//отправляем событие Added для DevicesSubStore, т.к. ранее
						//устройство уже существовало в системе
						domainStore.Devices.Changed.Raise(new DevicesSubStoreChangedEventArgs(
							_device, DevicesSubStoreChangedEventArgs.ChangeType.Added));	
					}
					else
					{
						//если устройство стало выключено, то - то разницы нет
						domainStore.Devices.Changed.Raise(new DevicesSubStoreChangedEventArgs(
							_device, DevicesSubStoreChangedEventArgs.ChangeType.Deleted));
					}
				}
			}
		}
	}
}
