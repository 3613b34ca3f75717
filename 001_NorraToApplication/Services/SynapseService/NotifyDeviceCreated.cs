/*
 * Notification that adds a new device to the store, rejecting it in ValidateAndPrepare if any
 * device in GetFullList already has the same Id.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using NorraTo.Application.Store;
using NorraTo.Domain.Models;

namespace NorraTo.Application.Services.SynapseService
{
	/// <summary>
	/// Событие от устройства - создано новое устройство
	/// </summary>
    public class NotifyDeviceCreated : NotifyBase
    {
	    public Device Device { get; private set; }

        public NotifyDeviceCreated(Device device)
        {
	        Device = device ?? throw new ArgumentNullException(nameof(device));
        }

        public override string ToString()
        {
	        // With ReferenceLoopHandling.Ignore, Json.NET skips a reference back into an object
	        // already being written instead of throwing.
	        var str = JsonConvert.SerializeObject(this,
		        new JsonSerializerSettings() {ReferenceLoopHandling = ReferenceLoopHandling.Ignore});
	        return $"NotifyDeviceCreated: {str}";
		}

        internal override void ValidateAndPrepare(DomainStore domainStore)
        {
	        if (domainStore.Devices.GetFullList().Any(x => x.Id == Device.Id))
		        throw new Exception($"Уже существует устройство с идентификатором {Device.Id}");
        }

        /// <summary>
        /// Assumes ValidateAndPrepare has passed, since no duplicate check is made here.
        /// </summary>
        internal override void Process(DomainStore domainStore)
        {
	        domainStore.Devices.Add(Device);
        }
    }
}
