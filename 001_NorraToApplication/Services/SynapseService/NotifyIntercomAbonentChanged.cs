/*
 * Notification that updates an intercom abonent found by Id in ValidateAndPrepare. Process sets
 * its name, type and call state within one change-accumulation scope.
 */
using Newtonsoft.Json;
using System;
using NorraTo.Application.Store;
using NorraTo.Domain.Models;

namespace NorraTo.Application.Services.SynapseService
{
	public class NotifyIntercomAbonentChanged : NotifyBase
	{
		public string Id { get; private set; }
		public string Name { get; private set; }
		public IntercomAbonentType Type { get; private set; }
		public IntercomCallState CallState { get; private set; }

		private IntercomAbonent _intercomAbonent;
		public NotifyIntercomAbonentChanged(string id, string name, IntercomAbonentType type,
			IntercomCallState callState)
		{
			Id = id;
			Name = name;
			Type = type;
			CallState = callState;
		}

		public override string ToString()
		{
			var str = JsonConvert.SerializeObject(this);
			return $"NotifyIntercomAbonentChanged: {str}";
		}

		internal override void ValidateAndPrepare(DomainStore domainStore)
		{
			_intercomAbonent = domainStore.IntercomAbonents.GetById(Id);
		}

		internal override void Process(DomainStore domainStore)
		{
			// Both changes run inside a single StartAccamulate scope, which the using block closes
			// even if one throws.
			using (_intercomAbonent.Changed.StartAccamulate())
			{
				_intercomAbonent.Update(Name, Type);
				_intercomAbonent.SetState(CallState);
			}
		}
	}
}
