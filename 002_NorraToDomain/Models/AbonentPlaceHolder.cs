/*
 * Holds an optional Abonent slot that can be filled, replaced or cleared until LockForChange is
 * called. After that, SetAbonent and Clear throw, and nothing unlocks it.
 */
namespace NorraTo.Domain.Models
{
	using System;

	public class AbonentPlaceHolder
	{
		private bool _locked;
		public Abonent Abonent { get; private set; }
		public bool IsSetted => this.Abonent != null;

		public AbonentPlaceHolder()
		{
		}

		public AbonentPlaceHolder(Abonent abonent)
		{
			this.Abonent = abonent;
		}

		internal void LockForChange()
		{
			this._locked = true;
		}

		public void SetAbonent(Abonent abonent)
		{
			if (_locked) throw new Exception("Изменение места абонента не возможно");
			this.Abonent = abonent;
		}

		public void Clear()
		{
			if (_locked) throw new Exception("Изменение места абонента не возможно");
			this.Abonent = null;
		}
	}
}
