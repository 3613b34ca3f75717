/*
 * Notification that adds an intercom abonent to the store. ValidateAndPrepare throws if one with
 * the same Id exists, and Process then adds it.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using NorraTo.Application.Store;
using NorraTo.Domain.Models;

namespace NorraTo.Application.Services.SynapseService
{
	public class NotifyIntercomAbonentCreated : NotifyBase
	{
		/// <summary>
		/// JsonProperty lets the private abonent appear in ToString output.
		/// </summary>
		[JsonProperty]
		private IntercomAbonent _intercomAbonent;

		public NotifyIntercomAbonentCreated(IntercomAbonent intercomAbonent)
		{
			_intercomAbonent = intercomAbonent ?? throw new ArgumentNullException(nameof(intercomAbonent));
		}

		public override string ToString()
		{
			var str = JsonConvert.SerializeObject(this);
			return $"NotifyIntercomAbonentCreated: {str}";
		}

		internal override void ValidateAndPrepare(DomainStore domainStore)
		{
			if (domainStore.IntercomAbonents.Any(x => x.Id == _intercomAbonent.Id))
				throw new Exception($"Уже существует абонент технической связи с идентификатором {_intercomAbonent.Id}");
		}

		internal override void Process(DomainStore domainStore)
		{
			domainStore.IntercomAbonents.Add(_intercomAbonent);
		}
	}
}
