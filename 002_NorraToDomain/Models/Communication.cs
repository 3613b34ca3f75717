/*
 * Represents one live link among abonents: a two-party Connection, a Group led by a master
 * abonent, or a Conference. Each constructor stores the participants, then attaches itself to each
 * one through Abonent.SetCommunication, which raises their ConnectionChanged. Disconnect reverses
 * that and empties the list. If an abonent already has a link, that call throws partway through
 * the loop, and abonents earlier in the list stay attached. Changes to the blocked state are also
 * reported through each participant's ConnectionChanged.
 */
namespace NorraTo.Domain.Models
{
	using System;
	using System.Collections.Generic;

	public class Communication
	{
		public string Id { get; private set; }
		public IReadOnlyCollection<Abonent> Abonents => _abonents;
		public CommunicationType CommunicationType { get; private set; }
		public bool IsBlocked { get; private set; }

		public Abonent MasterAbonent { get; private set; }
		public string UserCreated { get; private set; }
		public DateTime DateCreated { get; private set; }

		public static Communication CreateCommunication(string id, Abonent masterAbonent, List<Abonent> abonents, DateTime dateCreated, string userCreated)
		{
			// A master abonent gives Group; otherwise exactly two abonents give Connection.
			// Anything else, such as one or three abonents, gives Conference, and a null list then
			// throws ArgumentNullException.
			if (masterAbonent != null)
				return new Communication(id, masterAbonent, abonents, dateCreated, userCreated);
			if (abonents?.Count == 2)
				return new Communication(id, abonents[0], abonents[1], dateCreated, userCreated);
			return new Communication(id, abonents, dateCreated, userCreated);
		}

		private List<Abonent> _abonents = new List<Abonent>();

		public Communication(string id, Abonent abonent1, Abonent abonent2, DateTime dateCreated = new DateTime(), string userCreated = null)
		{
			if (string.IsNullOrEmpty(id)) throw new ArgumentException("Не указан идентификатор соединения", nameof(id));
			this.Id = id;
			this.CommunicationType = CommunicationType.Connection;
			_abonents.Add(abonent1 ?? throw new ArgumentNullException(nameof(abonent1)));
			_abonents.Add(abonent2 ?? throw new ArgumentNullException(nameof(abonent2)));
			DateCreated = dateCreated;
			UserCreated = userCreated;
			SetCommunicationToAbbonents();
		}

		public Communication(string id, Abonent masterAbonent, List<Abonent> abonents, DateTime dateCreated = new DateTime(), string userCreated = null)
		{
			if (string.IsNullOrEmpty(id)) throw new ArgumentException("Не указан идентификатор соединения", nameof(id));
			this.Id = id;
			this.CommunicationType = CommunicationType.Group;
			// The master is stored separately and is linked only if it also appears in the
			// abonents list.
			MasterAbonent = masterAbonent ?? throw new ArgumentNullException(nameof(masterAbonent));
			_abonents.AddRange(abonents ?? throw new ArgumentNullException(nameof(abonents)));
			DateCreated = dateCreated;
			UserCreated = userCreated;
			SetCommunicationToAbbonents();
		}

		public Communication(string id, List<Abonent> abonents, DateTime dateCreated = new DateTime(), string userCreated = null)
		{
			if (string.IsNullOrEmpty(id)) throw new ArgumentException("Не указан идентификатор соединения", nameof(id));
			this.Id = id;
			this.CommunicationType = CommunicationType.Conference;
			_abonents.AddRange(abonents ?? throw new ArgumentNullException(nameof(abonents)));
			DateCreated = dateCreated;
			UserCreated = userCreated;
			SetCommunicationToAbbonents();
		}

		public void Disconnect()
		{
			// Each abonent is detached and raises ConnectionChanged before the list is replaced
			// with an empty one.
			foreach (var abonent in _abonents)
				abonent.SetCommunication(null);
			_abonents = new List<Abonent>();
		}

		public void ChangeIsBlocked(bool isBlocked)
		{
			// Participants are notified only when the blocked state actually flips.
			if (IsBlocked != isBlocked)
			{
				IsBlocked = isBlocked;
				foreach (var abonent in _abonents)
				{
					abonent.ConnectionChanged.Raise(EventArgs.Empty);
				}
			}
		}

		private void SetCommunicationToAbbonents()
		{
			foreach (var abonent in _abonents)
				abonent.SetCommunication(this);
		}
	}
}
