/*
 * Models a subscriber endpoint tied to a Device. It holds display settings, test-mode flags, gains
 * and at most one current Communication. Most mutators compare with the stored value and, only
 * when something differs, store it and raise Changed, so subscribers and awaiters from
 * CreateChangeAwaiter see only real edits; Update is the exception. Communication attaches and
 * detaches itself through the internal SetCommunication, which raises ConnectionChanged instead.
 * Test-mode combinations are checked by ValidateTestMode before any change is applied, and
 * equality is by value over nearly all fields.
 */
namespace NorraTo.Domain.Models
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class Abonent
	{
		public string Id { get; private set; }
		public Device Device { get; private set; }
		public Group Group { get; private set; }
		public string Title { get; private set; }
		public string Alias { get; private set; }
		public AbonentMode Mode { get; private set; }
		public AbonentTestMode TestMode { get; private set; }
		public OperatorToAbonentMode OperatorMode { get; private set; }
		public int Port { get; private set; }
		public int OrderNumber { get; private set; }
		public string Comment { get; private set; }
		public bool ShowGroup { get; private set; }
		public bool ShowAlias { get; private set; }
		public bool Available { get; private set; }
		public Communication Communication { get; private set; }
		public Signal Signal { get; }
		/// <summary>
		/// True only when the abonent itself is marked available, its device is enabled and the
		/// device state is Connected; any one of the three failing gives false.
		/// </summary>
		public bool AvailableGeneralized => this.Available && this.Device.Enabled && this.Device.State == DeviceState.Connected;
		public double InGain { get; private set; }
		public double OutGain { get; private set; }
		public bool IsLoggingEnabled { get; private set; }
		public List<SynIntercomAbonent> SynIntercomAbonents { get; private set; }

		public bool HasConnection => this.Communication != null;
		/// <summary>
		/// Each Has* property tests one bit of the TestMode flags; HasAnyTestMode is true when any
		/// bit at all is set.
		/// </summary>
		public bool HasTone => (this.TestMode & AbonentTestMode.Tone) != 0;
		public bool HasTone2 => (this.TestMode & AbonentTestMode.Tone2) != 0;
		public bool HasLoop => (this.TestMode & AbonentTestMode.Loop) != 0;
		public bool HasLoopBack => (this.TestMode & AbonentTestMode.LoopBack) != 0;
		public bool HasAnyTestMode => this.TestMode != AbonentTestMode.None;
		public bool HasToneServer => (this.TestMode & AbonentTestMode.ToneServer) != 0;
		public bool HasTone2Server => (this.TestMode & AbonentTestMode.Tone2Server) != 0;
		public bool HasToneAll => (this.TestMode & AbonentTestMode.ToneAll) != 0;
		public bool HasTone2All => (this.TestMode & AbonentTestMode.Tone2All) != 0;
		/// <summary>
		/// Changed reports edits to settings, while ConnectionChanged reports link changes and
		/// block-state changes raised from Communication.
		/// </summary>
		public EventHandlerWithAccumulation<Abonent, EventArgs> Changed { get; private set; }
		public EventHandlerWithAccumulation<Abonent, EventArgs> ConnectionChanged { get; private set; }

		public EventAwaiter<Abonent, EventArgs> CreateConnectionChangeAwaiter()
		{
			// The lambdas let the awaiter attach and detach its own handler; this one passes 0 as
			// the timeout, whereas CreateChangeAwaiter defaults to 10000 ms.
			return new EventAwaiter<Abonent, EventArgs>(e => this.ConnectionChanged.Event += e, e => this.ConnectionChanged.Event -= e, 0);
		}

		public EventAwaiter<Abonent, EventArgs> CreateChangeAwaiter(int timeoutMs = 10000)
		{
			return new EventAwaiter<Abonent, EventArgs>(e => this.Changed.Event += e, e => this.Changed.Event -= e, timeoutMs);
		}

		public Abonent(string id, Device device, Group group, string title, string alias, AbonentMode mode, int port, int orderNumber, string comment, bool showGroup, bool showAlias, bool available, bool logging = false, IEnumerable<SynIntercomAbonent> intercomAbonents = null)
		{
			this.Changed = new EventHandlerWithAccumulation<Abonent, EventArgs>(this);
			this.ConnectionChanged = new EventHandlerWithAccumulation<Abonent, EventArgs>(this);
			this.Signal = new Signal(this);
			// A null or empty id, or a null device, throws ArgumentException; group, title, alias
			// and comment may be null.
			if (string.IsNullOrEmpty(id)) throw new ArgumentException("Не задан идентификатор абонента", nameof(id));
			device = device ?? throw new ArgumentException("Не задано устройство для абонента " + id, nameof(device));
			this.Id = id;
			this.Device = device;
			this.Group = group;
			this.Title = title;
			this.Alias = alias;
			this.Mode = mode;
			this.Port = port;
			this.OrderNumber = orderNumber;
			this.Comment = comment;
			this.ShowGroup = showGroup;
			this.ShowAlias = showAlias;
			this.Available = available;
			this.IsLoggingEnabled = logging;
			// Copies the given sequence into a new list, so later edits to the caller's collection
			// don't reach this abonent; null gives an empty list.
			this.SynIntercomAbonents = new List<SynIntercomAbonent>(intercomAbonents ?? Enumerable.Empty<SynIntercomAbonent>());
		}

		public Abonent Clone()
		{
			// Rebuilding through the constructor gives the clone its own new Changed,
			// ConnectionChanged and Signal objects, and no Communication.
			var abonent = new Abonent(id: this.Id, device: this.Device, group: this.Group, title: this.Title, alias: this.Alias, mode: this.Mode,
				port: this.Port, orderNumber: this.OrderNumber, comment: this.Comment, showGroup: this.ShowGroup, showAlias: this.ShowAlias, available: this.Available,
				logging: this.IsLoggingEnabled, intercomAbonents: this.SynIntercomAbonents);
			// Test mode, gains and operator mode have no constructor parameters, so they are
			// applied through the normal setters. AddTestMode returns early when TestMode is None.
			abonent.AddTestMode(this.TestMode);
			abonent.SetGain(this.InGain, this.OutGain);
			abonent.SetOperatorMode(this.OperatorMode);
			return abonent;
		}

		/// <summary>
		/// Unlike the single-field methods below, this overwrites all six values and raises Changed
		/// on every call, even when nothing differs.
		/// </summary>
		public void Update(Group group, string title, string alias, string comment, bool showGroup, bool showAlias)
		{
			this.Group = group;
			this.Title = title;
			this.Alias = alias;
			this.Comment = comment;
			this.ShowGroup = showGroup;
			this.ShowAlias = showAlias;
			this.Changed.Raise(EventArgs.Empty);
		}

		public void UpdateAlias(string alias)
		{
			// Returns without raising Changed when the value is unchanged; the other single-value
			// setters follow the same guard.
			if (this.Alias == alias) return;
			this.Alias = alias;
			this.Changed.Raise(EventArgs.Empty);
		}

		public void UpdateComment(string comment)
		{
			if (this.Comment == comment) return;
			this.Comment = comment;
			this.Changed.Raise(EventArgs.Empty);
		}

		public void ChangeOrder(int orderNumber)
		{
			if (orderNumber == this.OrderNumber) return;
			this.OrderNumber = orderNumber;
			this.Changed.Raise(EventArgs.Empty);
		}

		public void ChangeMode(AbonentMode mode)
		{
			if (this.Mode == mode) return;
			this.Mode = mode;
			this.Changed.Raise(EventArgs.Empty);
		}

		public void ChangeAvailable(bool available)
		{
			if (this.Available == available) return;
			this.Available = available;
			this.Changed.Raise(EventArgs.Empty);
		}

		public void ChangeOperatorMode(OperatorToAbonentMode mode)
		{
			if (this.OperatorMode == mode) return;
			this.OperatorMode = mode;
			this.Changed.Raise(EventArgs.Empty);
		}

		internal void SetCommunication(Communication communication)
		{
			// Attaching a second Communication throws, while passing null detaches at any time.
			// ConnectionChanged is raised on every call that doesn't throw, including null over
			// null.
			if (communication != null && this.HasConnection) throw new Exception("Для абонента " + this.Id + " уже установлено соединение");
			this.Communication = communication;
			this.ConnectionChanged.Raise(EventArgs.Empty);
		}

		public bool IsConnectedWith(Abonent abonent)
		{
			// An abonent is never connected with itself; otherwise both must hold Communications
			// with the same Id.
			if (abonent == this) return false;
			if (this.Communication == null || abonent.Communication == null) return false;
			return abonent.Communication.Id == this.Communication.Id;
		}

		public bool IsConnectedWith(Device device)
		{
			if (this.Communication == null) return false;
			// True when any other participant of this Communication is on the given device; this
			// abonent's own device does not count.
			return this.Communication.Abonents.Any(a => a != this && a.Device == device);
		}

		public void AddTestMode(AbonentTestMode mode)
		{
			// None is a no-op. The mode is checked alone and merged with the current flags, then
			// rejected if all its bits are already set. Example: with Tone set, adding Tone2 fails
			// the merged check (two tones), and adding LoopBack fails because LoopBack must be
			// exclusive.
			if (mode == AbonentTestMode.None) return;
			ValidateTestMode(mode);
			ValidateTestMode(this.TestMode | mode);
			if ((this.TestMode & mode) == mode) throw new ArgumentException($"Уже установлен данный режим тестовой связи ({mode})");
			this.ChangeTestMode(this.TestMode | mode);
		}

		public void RemoveTestMode(AbonentTestMode mode)
		{
			if (mode == AbonentTestMode.None) return;
			// All clears every flag at once, without checking which ones are set.
			if (mode == AbonentTestMode.All)
			{
				this.ChangeTestMode(AbonentTestMode.None);
				return;
			}
			// Throws only when none of the requested bits is set; with only Loop set, removing
			// Loop|Tone passes and clears just Loop.
			if ((this.TestMode & mode) == 0) throw new ArgumentException($"Отсутвует данный режим тестовой связи ({mode})");
			this.ChangeTestMode(this.TestMode & ~mode);
		}

		/// <summary>
		/// Same effect as ChangeOperatorMode; Clone uses this one.
		/// </summary>
		public void SetOperatorMode(OperatorToAbonentMode newOperatorMode)
		{
			if (this.OperatorMode == newOperatorMode) return;
			this.OperatorMode = newOperatorMode;
			this.Changed.Raise(EventArgs.Empty);
		}

		public void SetGain(double inGain, double outGain)
		{
			// Exact double comparison: a difference in either gain stores both values and raises
			// Changed once.
			if (inGain == this.InGain && outGain == this.OutGain) return;
			this.InGain = inGain;
			this.OutGain = outGain;
			this.Changed.Raise(EventArgs.Empty);
		}

		public void EnableLogging(bool isEnabled)
		{
			if (this.IsLoggingEnabled == isEnabled) return;
			this.IsLoggingEnabled = isEnabled;
			this.Changed.Raise(EventArgs.Empty);
		}

		public void UpdateIntercomAbonents(List<SynIntercomAbonent> abonents)
		{
			// Treated as unchanged when the counts match and every current Id appears in the new
			// list, in any order. Otherwise the caller's list object itself is stored, not a copy.
			if (this.SynIntercomAbonents.Count == abonents.Count && this.SynIntercomAbonents.TrueForAll(x => abonents.Exists(y => x.Id == y.Id))) return;
			this.SynIntercomAbonents = abonents;
			this.Changed.Raise(EventArgs.Empty);
		}

		private void ChangeTestMode(AbonentTestMode mode)
		{
			// Single write point for TestMode from AddTestMode and RemoveTestMode; skips Changed
			// when the resulting flags equal the current ones.
			if (mode == this.TestMode) return;
			this.TestMode = mode;
			this.Changed.Raise(EventArgs.Empty);
		}

		/// <summary>
		/// LoopBack may not coexist with Loop or any of the six tone flags. Within each pair
		/// (Tone/Tone2, ToneServer/Tone2Server, ToneAll/Tone2All) at most one may be set. Example:
		/// Loop|Tone passes, Tone|Tone2 throws.
		/// </summary>
		private static void ValidateTestMode(AbonentTestMode mode)
		{
			var conLoop = (mode & AbonentTestMode.Loop) != 0;
			var conLoopBack = (mode & AbonentTestMode.LoopBack) != 0;
			var conTone = (mode & AbonentTestMode.Tone) != 0;
			var conTone2 = (mode & AbonentTestMode.Tone2) != 0;
			var serverTone = (mode & AbonentTestMode.ToneServer) != 0;
			var serverTone2 = (mode & AbonentTestMode.Tone2Server) != 0;
			var tone = (mode & AbonentTestMode.ToneAll) != 0;
			var tone2 = (mode & AbonentTestMode.Tone2All) != 0;
			if (conLoopBack && (conLoop || conTone || conTone2 || serverTone || serverTone2 || tone || tone2)) throw new ArgumentException("Обратная петля может быть включена только эксклюзивно");
			if (conTone && conTone2 || serverTone && serverTone2 || tone && tone2) throw new ArgumentException("Может быть включен только один Тон");
		}

		public override bool Equals(object obj)
		{
			var abonent = obj as Abonent;
			// Compares Id, device Id and group Id first, then title, alias and comment, where null
			// and empty count as equal, then all scalar settings and gains.
			if (abonent == null || this.Id != abonent.Id || this.Device.Id != abonent.Device.Id) return false;
			if (this.Group?.Id != abonent.Group?.Id) return false;
			if (this.Title != abonent.Title && (!string.IsNullOrEmpty(this.Title) || !string.IsNullOrEmpty(abonent.Title))) return false;
			if (this.Alias != abonent.Alias && (!string.IsNullOrEmpty(this.Alias) || !string.IsNullOrEmpty(abonent.Alias))) return false;
			if (this.Mode != abonent.Mode || this.Port != abonent.Port || this.OrderNumber != abonent.OrderNumber) return false;
			if (this.Comment != abonent.Comment && (!string.IsNullOrEmpty(this.Comment) || !string.IsNullOrEmpty(abonent.Comment))) return false;
			if (this.ShowGroup != abonent.ShowGroup || this.ShowAlias != abonent.ShowAlias || this.Available != abonent.Available || this.TestMode != abonent.TestMode || this.OperatorMode != abonent.OperatorMode || this.InGain != abonent.InGain || this.OutGain != abonent.OutGain || this.IsLoggingEnabled != abonent.IsLoggingEnabled) return false;
			// Communication doesn't override Equals, so this compares identity; intercom abonents
			// match by count and by Id membership in either order.
			if (!EqualityComparer<Communication>.Default.Equals(this.Communication, abonent.Communication) || this.SynIntercomAbonents.Count != abonent.SynIntercomAbonents.Count) return false;
			return this.SynIntercomAbonents.TrueForAll(x => abonent.SynIntercomAbonents.Exists(y => x.Id == y.Id));
		}

		public override int GetHashCode()
		{
			// Combines the same fields as Equals except the two gains, folding null text to empty
			// to match Equals. Intercom abonents add only their count, so equal objects still hash
			// alike.
			var hashCode = 1393690965;
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.Id);
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.Device.Id);
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.Group?.Id);
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.Title ?? "");
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.Alias ?? "");
			hashCode = hashCode * -1521134295 + this.Mode.GetHashCode();
			hashCode = hashCode * -1521134295 + this.Port.GetHashCode();
			hashCode = hashCode * -1521134295 + this.OrderNumber.GetHashCode();
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.Comment ?? "");
			hashCode = hashCode * -1521134295 + this.ShowGroup.GetHashCode();
			hashCode = hashCode * -1521134295 + this.ShowAlias.GetHashCode();
			hashCode = hashCode * -1521134295 + this.Available.GetHashCode();
			hashCode = hashCode * -1521134295 + this.TestMode.GetHashCode();
			hashCode = hashCode * -1521134295 + this.OperatorMode.GetHashCode();
			hashCode = hashCode * -1521134295 + this.IsLoggingEnabled.GetHashCode();
			hashCode = hashCode * -1521134295 + EqualityComparer<Communication>.Default.GetHashCode(this.Communication);
			hashCode = hashCode * -1521134295 + this.SynIntercomAbonents.Count;
			return hashCode;
		}
	}
}
