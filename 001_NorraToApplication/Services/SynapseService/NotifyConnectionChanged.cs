/*
 * Notification that resets which abonents belong to an existing communication and sets its blocked
 * flag. ValidateAndPrepare finds the communication, checks the inputs, resolves the master and new
 * abonents, and decides whether membership changed. Process relies on those prepared fields, so it
 * must run afterwards. If membership is unchanged, only the blocked flag is applied.
 */
using Newtonsoft.Json;
using NorraTo.Domain.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using NorraTo.Application.Store;

namespace NorraTo.Application.Services.SynapseService
{
	
	public class NotifyConnectionChanged : NotifyBase
	{
		public string Id { get; private set; }
		public string MasterAbonentId { get; private set; }
		public List<string> AbonentIds { get; private set; }
		public bool? IsBlocked { get; private set; }
		public string UserCreated { get; private set; }
		public DateTime DateCreated { get; private set; }

		private Communication _communication;
		private List<Abonent> _newAbonents = new List<Abonent>();
		private bool _noChange;
		private Abonent _masterAbonent;

		public NotifyConnectionChanged(string id, string masterAbonent,
			List<string> abonentIds, bool? isBlocked, DateTime dateCreated = default, string userCreated = null)
		{
			Id = id;
			AbonentIds = abonentIds;
			MasterAbonentId = masterAbonent;
			IsBlocked = isBlocked;
			DateCreated = dateCreated;
			UserCreated = userCreated;
		}

		public override string ToString()
		{
			var str = JsonConvert.SerializeObject(this);
			return $"NotifyConnectionChanged: {str}";
		}

		internal override void ValidateAndPrepare(DomainStore domainStore)
		{
			// The communication is found only through abonents that reference it, so a
			// communication with no abonents throws here.
			_communication = domainStore.Abonents.Where(x=>x.Communication?.Id == Id)
				.Select(x => x.Communication).FirstOrDefault();
			if (_communication == null)
				throw new Exception($"Не обнаружено соединение с идентификатором {Id}");

			if (IsBlocked == null)
				throw new Exception($"Блокировка не определена");

			if (AbonentIds == null)
				throw new Exception($"Список абонентов пуст");

			// An empty or null master id leaves _masterAbonent null, and that null is passed on to
			// CreateCommunication.
			if (!string.IsNullOrEmpty(MasterAbonentId))
			{
				_masterAbonent = domainStore.Abonents.GetById(MasterAbonentId);
			}

			var oldAbonents = domainStore.Abonents.Where(x => x.Communication?.Id == Id);

			foreach (var id in AbonentIds)
			{
				var abonent = domainStore.Abonents.GetById(id);
				_newAbonents.Add(abonent);
			}

			// Unchanged means the same count and every old abonent present in the new list; for
			// example, old {A,B} and new [B,A] count as no change.
			_noChange = oldAbonents.Count() == _newAbonents.Count 
			            && oldAbonents.All(a => _newAbonents.Contains(a));
		}

		internal override void Process(DomainStore domainStore)
		{
			if (!_noChange)
			{
				// The old communication is disconnected before a replacement with the same Id is
				// created from the new abonents.
				_communication.Disconnect();
				_communication = Communication.CreateCommunication(
					Id, _masterAbonent, _newAbonents, DateCreated, UserCreated);

			}
			_communication.ChangeIsBlocked(IsBlocked.Value);
		}
	}
}
