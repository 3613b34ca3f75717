/*
 * Batch notification that applies per-abonent change notifications in list order, then tells each
 * device whose abonent order numbers changed to refresh its ordering.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using NorraTo.Application.Store;
using NorraTo.Domain.Models;

namespace NorraTo.Application.Services.SynapseService
{
	/// <summary>
	/// Событие от устройства - изменение списка подключенных абонентов
	/// </summary>
	public class NotifyDeviceAbonentsListChanged : NotifyBase
	{
		/// <summary>
		/// JsonProperty lets the private list appear in ToString output.
		/// </summary>
		[JsonProperty]
		private List<NotifyAbonentChanged> _abonentsListChangeNotify;

        public NotifyDeviceAbonentsListChanged(List<NotifyAbonentChanged> abonentsListChangeNotify)
		{
			_abonentsListChangeNotify = abonentsListChangeNotify
			                            ?? throw new ArgumentNullException(nameof(abonentsListChangeNotify));
		}

		public override string ToString()
		{
			var str = JsonConvert.SerializeObject(this);
			return $"NotifyDeviceAbonentsListChanged: {str}";
		}

		/// <summary>
		/// Each child is validated inside Process just before it runs, so a child that throws
		/// leaves the earlier ones already applied.
		/// </summary>
		internal override void ValidateAndPrepare(DomainStore domainStore)
		{
			//ничего не делаем
		}

		internal override void Process(DomainStore domainStore)
		{
			// A set ensures that a device with several reordered abonents is notified only once.
			var deviceChanged = new HashSet<Device>();
			foreach (var abonentChangedNotify in _abonentsListChangeNotify)
			{
				var oldAbonent = domainStore.Abonents.GetById(abonentChangedNotify.Id);
				// The stored order number is read before the child notification runs, so it is the
				// value from before this batch.
				if (oldAbonent.OrderNumber != abonentChangedNotify.OrderNumber)
				{
					deviceChanged.Add(oldAbonent.Device);
				}
				abonentChangedNotify.ValidateAndPrepare(domainStore);
				abonentChangedNotify.Process(domainStore);
			}
			foreach (var device in deviceChanged)
			{
				device.AbonentsListOrderChanged();
			}
		}
	}
}
