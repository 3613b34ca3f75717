/*
 * Defines the notification messages that arrive from the Synapse service and apply remote changes
 * to the local DomainStore: tone frequency, intercom groups, abonents, operator boards and
 * connections. Each one derives from NotifyBase and is handled in two steps, as
 * SynapseServiceNotifyChecker does. ValidateAndPrepare looks up the affected store objects, throws
 * on inconsistent data and caches what it found in private fields. Process then changes the store
 * using that cache, so it depends on ValidateAndPrepare having run first on the same instance.
 * Every ToString serializes the public state to JSON for log output, and InitialStateResult is a
 * plain data holder with no behavior.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorraTo.Application.Store;
using NorraTo.Domain.Models;

namespace NorraTo.Application.Services.SynapseService
{
    /// <summary>
    /// Carries the controller tone frequency; null is forwarded unchanged to the store, so it is an
    /// accepted value here.
    /// </summary>
    public class NotifyFrequencyChanged : NotifyBase
    {
        public NotifyFrequencyChanged(int? frequency)
        {
            this.ToneFrequency = frequency;
        }

        public int? ToneFrequency { get; private set; }
        /// <summary>
        /// Newtonsoft serializes the public properties, so a log line reads like
        /// NotifyFrequencyChanged: {"ToneFrequency":440}; the other notifications format their
        /// ToString the same way.
        /// </summary>
        public override string ToString()
        {
            var s = Newtonsoft.Json.JsonConvert.SerializeObject(this);

            return $"{nameof(NotifyFrequencyChanged)}: {s}";
        }

        internal override void ValidateAndPrepare(DomainStore domainStore)
        {
            //нечего валидировать
        }

        internal override void Process(DomainStore domainStore)
        {
            domainStore.ChangeToneFrequency(this.ToneFrequency);
        }
    }


    public class NotifySynIntercomGroupChange : NotifyBase
    {
        /// <summary>
        /// Stored group found by ValidateAndPrepare; Process edits this instance, not the incoming
        /// Group.
        /// </summary>
        private SynIntercomGroup _groupForChange;

        public NotifySynIntercomGroupChange(SynIntercomGroup group)
        {
            this.Group = group ?? throw new System.ArgumentNullException(nameof(group));
        }

        public SynIntercomGroup Group { get; private set; }

        public override string ToString()
        {
            var s = Newtonsoft.Json.JsonConvert.SerializeObject(this);

            return $"{nameof(NotifySynIntercomGroupChange)}: {s}";
        }

        internal override void ValidateAndPrepare(DomainStore domainStore)
        {
            // Looks up the existing group by the incoming Id so that Process can update the object
            // the store already holds.
            _groupForChange = domainStore.SynIntercomGroups.GetById(Group.Id);
        }

        internal override void Process(DomainStore domainStore)
        {
            // Copies name, description and abonents from the received group onto the stored one;
            // the received object itself is not put into the store.
            _groupForChange.Update(this.Group.Name, this.Group.Description, this.Group.Abonents);
        }
    }


    public class NotifySynIntercomGroupCreate : NotifyBase
    {
        public NotifySynIntercomGroupCreate(SynIntercomGroup group)
        {
            this.Group = group ?? throw new System.ArgumentNullException(nameof(group));
        }

        public SynIntercomGroup Group { get; private set; }

        public override string ToString()
        {
            var s = Newtonsoft.Json.JsonConvert.SerializeObject(this);

            return $"{nameof(NotifySynIntercomGroupCreate)}: {s}";
        }

        internal override void ValidateAndPrepare(DomainStore domainStore)
        {
            // Rejects a duplicate Id before anything is added, so a repeated create notification
            // halts processing in the checker instead of producing two groups with one Id.
            bool alreadyExists = domainStore.SynIntercomGroups.Any(x => x.Id == Group.Id);

            if (alreadyExists)
            {
                throw new System.Exception("Уже существует интерком группа с идентификатором " + Group.Id);
            }
        }

        internal override void Process(DomainStore domainStore)
        {
            // The received instance itself becomes the stored group.
            domainStore.SynIntercomGroups.Add(this.Group);
        }
    }

    /// <summary>
    /// Plain property bag: nothing in it is validated or filled in by the notifications in this
    /// file.
    /// </summary>
    public class InitialStateResult
    {
        public List<Device> Devices { get; set; }
        public List<Group> Groups { get; set; }
        public List<User> Users { get; set; }
        public List<OperatorBoard> Boards { get; set; }
        public List<IntercomAbonent> IntercomAbonents { get; set; }
        public ServerConfig ServerConfig { get; set; }
        public UserSettings UserSettings { get; set; }
        public int? ControllerToneFrequency { get; set; }
        public List<SynIntercomGroup> IntercomGroups { get; set; }
        public ActiveUserParams ActiveUserParams { get; set; }
    }


    public class NotifyAbonentChanged : NotifyBase
    {
        /// <summary>
        /// Both fields are filled by ValidateAndPrepare; _group stays null when the notification
        /// has no GroupId.
        /// </summary>
        private Group _group;
        private Abonent _abonent;

        public NotifyAbonentChanged(string id, string deviceId, string groupId, string title, string alias, AbonentMode? mode, int port, int orderNumber, string comment, bool showGroup, bool showAlias, bool available, AbonentTestMode testMode, double? inGain, double? outGain, bool isLoggingEnabled, IEnumerable<SynIntercomAbonent> synIntercomAbonents)
        {
            this.Id = id;
            this.DeviceId = deviceId;
            this.GroupId = groupId;
            this.Title = title;
            this.Alias = alias;
            this.Mode = mode;
            this.Port = port;
            this.OrderNumber = orderNumber;
            this.Comment = comment;
            this.ShowGroup = showGroup;
            this.ShowAlias = showAlias;
            this.Available = available;
            this.TestMode = testMode;
            this.InGain = inGain;
            this.OutGain = outGain;
            this.IsLoggingEnabled = isLoggingEnabled;
            // The abonent sequence is copied into a new List, so later changes to the caller's
            // sequence do not reach this notification; a null sequence throws
            // ArgumentNullException here.
            this.SynIntercomAbonents = new List<SynIntercomAbonent>(synIntercomAbonents);
        }

        public string Id { get; private set; }
        public string DeviceId { get; private set; }
        public string GroupId { get; private set; }
        public string Title { get; private set; }
        public string Alias { get; private set; }
        public AbonentMode? Mode { get; private set; }
        public int Port { get; private set; }
        public int OrderNumber { get; private set; }
        public string Comment { get; private set; }
        public bool ShowGroup { get; private set; }
        public bool ShowAlias { get; private set; }
        public bool Available { get; private set; }
        public AbonentTestMode TestMode { get; private set; }
        public double? InGain { get; private set; }
        public double? OutGain { get; private set; }
        public bool IsLoggingEnabled { get; private set; }
        public List<SynIntercomAbonent> SynIntercomAbonents { get; private set; }

        public override string ToString()
        {
            var s = Newtonsoft.Json.JsonConvert.SerializeObject(this);

            return $"{nameof(NotifyAbonentChanged)}: {s}";
        }

        internal override void ValidateAndPrepare(DomainStore domainStore)
        {
            // Port and device are compared with the stored abonent and never written by Process,
            // so a notification that would move an abonent to another port or device is treated as
            // an error.
            _abonent = domainStore.Abonents.GetById(Id);

            if (_abonent.Port != this.Port)
            {
                throw new System.Exception("Неожиданно изменился порт абонента");
            }

            if (_abonent.Device.Id != this.DeviceId)
            {
                throw new System.Exception("Неожиданно изменилось устройство абонента");
            }

            // An empty GroupId means no group: _group stays null and is passed as null to Update.
            if (!string.IsNullOrEmpty(GroupId))
            {
                _group = domainStore.Groups.GetById(GroupId);
            }

            // Mode is required because Process reads Mode.Value.
            if (Mode == null)
            {
                throw new System.Exception("Не определен режим абонента");
            }
        }

        internal override void Process(DomainStore domainStore)
        {
            // All edits run inside the accumulation scope started by StartAccamulate on the
            // abonent's Changed event, which ends when the using block disposes it.
            using (_abonent.Changed.StartAccamulate())
            {
                _abonent.Update(_group, Title, Alias, Comment, ShowGroup, ShowAlias);
                _abonent.EnableLogging(IsLoggingEnabled);
                _abonent.ChangeAvailable(Available);
                _abonent.ChangeMode(this.Mode.Value);
                _abonent.ChangeOrder(this.OrderNumber);
                // A null gain keeps the current value: with InGain null and OutGain 2.0 the call
                // becomes SetGain(current InGain, 2.0).
                _abonent.SetGain(InGain ?? _abonent.InGain, OutGain ?? _abonent.OutGain);
                // Clearing every test mode before adding the received one replaces the flags
                // instead of merging them with the old ones.
                _abonent.RemoveTestMode(AbonentTestMode.All);
                _abonent.AddTestMode(TestMode);
                _abonent.UpdateIntercomAbonents(SynIntercomAbonents);
            }
        }
    }

    /// <summary>
    /// Two-phase contract: ValidateAndPrepare throws on bad input and caches lookups, Process
    /// applies the change; the checker runs both for one notification before starting the next.
    /// </summary>
    public abstract class NotifyBase
    {
        internal abstract void ValidateAndPrepare(DomainStore domainStore);
        internal abstract void Process(DomainStore domainStore);
    }

    public class NotifyBoardCreated : NotifyBase
    {
        public NotifyBoardCreated(OperatorBoard boardPrimaryInfo, IList<string> switchBoardAbonentIds)
        {
            this.BoardPrimaryInfo = boardPrimaryInfo ?? throw new System.ArgumentNullException(nameof(boardPrimaryInfo));
            this.SwitchBoardAbonentIds = switchBoardAbonentIds ?? throw new System.ArgumentNullException(nameof(switchBoardAbonentIds));
        }

        public OperatorBoard BoardPrimaryInfo { get; private set; }

        public IList<string> SwitchBoardAbonentIds { get; private set; }
        public override string ToString()
        {
            var s = Newtonsoft.Json.JsonConvert.SerializeObject(this);

            return $"{nameof(NotifyBoardCreated)}: {s}";
        }

        internal override void ValidateAndPrepare(DomainStore domainStore)
        {
            // A duplicate board Id is rejected before the new board's switch board is touched.
            bool alreadyExists = domainStore.Boards.Any(x => x.Id == BoardPrimaryInfo.Id);

            if (alreadyExists)
            {
                throw new System.Exception("Уже существует конфигурация поля с идентификатором " + BoardPrimaryInfo.Id);
            }

            // Each id becomes one placeholder in the same order, and a null or empty id gives an
            // empty placeholder: ["a1", "", "a2"] becomes abonent a1, an empty slot, abonent a2.
            // The board is changed here, before Process adds it to the store.
            BoardPrimaryInfo.SwitchBoard.SetNewAbonentPlaceHolders(
                SwitchBoardAbonentIds.Select(x=> string.IsNullOrEmpty(x) ? new AbonentPlaceHolder() : new AbonentPlaceHolder(domainStore.Abonents.GetById(x))));
        }

        internal override void Process(DomainStore domainStore)
        {
            domainStore.Boards.Add(BoardPrimaryInfo);
        }
    }

    public class NotifyBoardUpdated : NotifyBase
    {
        /// <summary>
        /// Both fields are resolved in ValidateAndPrepare and applied by Process.
        /// </summary>
        private IEnumerable<AbonentPlaceHolder> _switchBoardAbonentPlaceHolders;
        private OperatorBoard _operatorBoardForChange;

        public string Id { get; private set; }
        public string Title { get; private set; }
        public int SwitchBoardRowsCount { get; private set; }
        public int SwitchBoardColumnsCount { get; private set; }
        public int ControlBoardRowsCount { get; private set; }
        public int ControlBoardColumnsCount { get; private set; }
        public int ControlBoardTotalElementsCount { get; private set; }
        public List<string> SwitchBoardAbonentIds { get; set; }
        public string ControlBoardTitle { get; private set; }
        public ControlBoardMode ControlBoardMode { get; private set; }
        public bool EnableControlField { get; private set; }
        public bool EnableSwitchField { get; private set; }
        public bool CanControlBoardEdit { get; private set; }
        public List<string> VuAbonentIds { get; set; }
        
        public override string ToString()
        {
            var s = Newtonsoft.Json.JsonConvert.SerializeObject(this);

            return $"{nameof(NotifyBoardUpdated)}: {s}";
        }

        public NotifyBoardUpdated(string id, string title, int switchBoardRowsCount, int switchBoardColumnsCount, int controlBoardRowsCount, int controlBoardColumnsCount, int controlBoardTotalElementsCount, List<string> abonentIds, List<string> vuAbonentIds, string controlBoardTitle, ControlBoardMode controlBoardMode, bool enableControlField, bool enableSwitchField, bool canControlEdit)
        {
            this.Id = id;
            this.Title = title;
            this.SwitchBoardRowsCount = switchBoardRowsCount;
            this.SwitchBoardColumnsCount = switchBoardColumnsCount;
            this.ControlBoardRowsCount = controlBoardRowsCount;
            this.ControlBoardColumnsCount = controlBoardColumnsCount;
            this.ControlBoardTotalElementsCount = controlBoardTotalElementsCount;
            this.SwitchBoardAbonentIds = abonentIds;
            this.VuAbonentIds = vuAbonentIds;
            this.ControlBoardTitle = controlBoardTitle;
            this.ControlBoardMode = controlBoardMode;
            this.EnableControlField = enableControlField;
            this.EnableSwitchField = enableSwitchField;
            this.CanControlBoardEdit = canControlEdit;
        }

        internal override void ValidateAndPrepare(DomainStore domainStore)
        {
            _operatorBoardForChange = domainStore.Boards.GetById(Id);
            // ToList forces every abonent lookup to run now, so an unknown id fails during
            // validation rather than midway through Process; empty ids give empty placeholders as
            // in NotifyBoardCreated.
            _switchBoardAbonentPlaceHolders = SwitchBoardAbonentIds.Select(x => string.IsNullOrEmpty(x) ? new AbonentPlaceHolder() : new AbonentPlaceHolder(domainStore.Abonents.GetById(x))).ToList();
        }

        internal override void Process(DomainStore domainStore)
        {
            // All board edits are grouped in one accumulation scope of the board's Changed event.
            using (_operatorBoardForChange.Changed.StartAccamulate())
            {
                _operatorBoardForChange.ChangeTitle(this.Title);
                _operatorBoardForChange.ChangeBoardsVisibility(EnableControlField, EnableSwitchField);
                _operatorBoardForChange.ChangeBoardEditing(CanControlBoardEdit);

                // The switch board is resized to the new row and column counts first, then given
                // the placeholder list prepared during validation.
                _operatorBoardForChange.SwitchBoard.Resize(this.SwitchBoardRowsCount, this.SwitchBoardColumnsCount);
                _operatorBoardForChange.SwitchBoard.SetNewAbonentPlaceHolders(_switchBoardAbonentPlaceHolders);

                _operatorBoardForChange.ControlBoard.SetNewVuAbonents(this.VuAbonentIds);
                _operatorBoardForChange.ControlBoard.Resize(this.ControlBoardRowsCount, this.ControlBoardColumnsCount, this.ControlBoardTotalElementsCount);
                _operatorBoardForChange.ControlBoard.ChangeTitle(this.ControlBoardTitle);
                _operatorBoardForChange.ControlBoard.ChangeMode(ControlBoardMode);
            }
        }
    }

    public class NotifyConnectionCreated : NotifyBase
    {
        public string Id { get; private set; }
        public Abonent MasterAbonent { get; private set; }
        public string MasterAbonentId { get; private set; }
        public List<string> AbonentIds { get; private set; }
        public string UserCreated { get; private set; }
        public DateTime DateCreated { get; private set; }

        public List<Abonent> Abonents = new List<Abonent>();

        /// <summary>
        /// An omitted dateCreated is default(DateTime), which is DateTime.MinValue, and is passed
        /// on unchanged to CreateCommunication.
        /// </summary>
        public NotifyConnectionCreated(string id, List<string> abonentIds, string masterAbonent, DateTime dateCreated = new DateTime(), string userCreated = null)
        {
            Id = id;
            AbonentIds = abonentIds;
            MasterAbonentId = masterAbonent;
            DateCreated = dateCreated;
            UserCreated = userCreated;
        }

        public override string ToString()
        {
            var s = Newtonsoft.Json.JsonConvert.SerializeObject(this);

            return $"{nameof(NotifyConnectionCreated)}: {s}";
        }

        internal override void ValidateAndPrepare(DomainStore domainStore)
        {
            // Only a null list is rejected; an empty list passes and leaves Abonents empty.
            if (AbonentIds == null)
            {
                throw new Exception("Список абонентов пуст");
            }

            if (string.IsNullOrEmpty(Id))
            {
                throw new Exception("Некорректный идентификатор " + Id);
            }

            // The master abonent is optional: with no id, MasterAbonent stays null.
            if (!string.IsNullOrEmpty(MasterAbonentId))
            {
                MasterAbonent = domainStore.Abonents.GetById(MasterAbonentId);

            }

            // Abonents receives the looked-up abonents in AbonentIds order; an unknown id stops
            // validation through GetById.
            foreach (string id in this.AbonentIds)
            {
                Abonent abonent = domainStore.Abonents.GetById(id);
                this.Abonents.Add(abonent);
            }
        }

        internal override void Process(DomainStore domainStore)
        {
            Communication.CreateCommunication(Id, MasterAbonent, Abonents, DateCreated, UserCreated);
        }
    }
}
