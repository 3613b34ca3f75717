/*
 * Batch notification that applies per-device change notifications in list order, then asks the
 * device substore to refresh its ordering once if any order number changed.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using NorraTo.Application.Store;
using NorraTo.Domain.Models;

namespace NorraTo.Application.Services.SynapseService
{
	/// <summary>
	/// Событие от устройства - изменение списка устройств на устройстве
	/// </summary>
	public class NotifyDeviceListChanged : NotifyBase
	{
		/// <summary>
		/// JsonProperty lets the private list appear in ToString output.
		/// </summary>
		[JsonProperty]
		private List<NotifyDeviceChanged> _deviceListChangeNotify;

		public NotifyDeviceListChanged(List<NotifyDeviceChanged> deviceListChangeNotify)
		{
			_deviceListChangeNotify = deviceListChangeNotify
			                            ?? throw new ArgumentNullException(nameof(deviceListChangeNotify));
		}

		public override string ToString()
		{
			var str = JsonConvert.SerializeObject(this);
			return $"NotifyDeviceListChanged: {str}";
		}

		/// <summary>
		/// Each child is validated inside Process just before it runs, so a failing child leaves
		/// earlier ones applied.
		/// </summary>
		internal override void ValidateAndPrepare(DomainStore domainStore)
		{
			//ничего не делаем
		}

		internal override void Process(DomainStore domainStore)
		{
			// A single flag ensures DeviceListOrderChanged runs at most once per batch.
			var arrangeChanged = false;
			foreach (var deviceChanged in _deviceListChangeNotify)
			{
				var oldDevice = domainStore.Devices.GetById(deviceChanged.Id, false);
				// The stored order is read before the child runs, so it holds the value from
				// before this batch.
				if (oldDevice.OrderNumber != deviceChanged.OrderNumber)
				{
					arrangeChanged = true;
				}
				deviceChanged.ValidateAndPrepare(domainStore);
				deviceChanged.Process(domainStore);
			}
			if(arrangeChanged)
				domainStore.Devices.DeviceListOrderChanged();
		}
	}
}
