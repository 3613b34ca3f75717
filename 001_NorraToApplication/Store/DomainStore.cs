/*
 * Holds the application's in-memory domain state as a set of sub-stores. The collection sub-stores
 * here each keep a concurrent dictionary keyed by Id, with internal add and remove methods that
 * raise their own Changed event. DomainStore owns them and passes itself to Abonents, Groups and
 * SynIntercomGroups so they can consult sibling sub-stores, as GroupsSubStore.Remove does with
 * Abonents. Clear swaps in fresh instances for every sub-store except License and raises
 * DomainStore.Changed. Handlers attached to the old sub-stores' events are therefore not carried
 * over, and holders of old references must read the properties again.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using NorraTo.Domain.Models;

namespace NorraTo.Application.Store
{
    public class DomainStore
    {
        public DevicesSubStore Devices { get; private set; } = new DevicesSubStore();
        public AbonentsSubStore Abonents { get; private set; }
        public GroupsSubStore Groups { get; private set; }
        public StoreState State { get; private set; } = new StoreState();
        public OperatorBoardsSubStore Boards { get; private set; } = new OperatorBoardsSubStore();
        public UsersSubStore Users { get; private set; } = new UsersSubStore();
        public LicenseSubStore License { get; private set; } = new LicenseSubStore();
        /// <summary>
        /// Null means no frequency is set; the value changes only through ChangeToneFrequency.
        /// </summary>
        public int? ControllerToneFrequency { get; private set; }
        public ActiveUserParams ActiveUserParams { get; private set; }

        public EventHandlerWithAccumulation<DomainStore, EventArgs> Changed { get; private set; }
        /// <summary>
        /// Passes timeoutMs, 10 000 ms by default, to the awaiter, whereas the sub-store awaiters
        /// shown pass no timeout.
        /// </summary>
        public EventAwaiter<DomainStore, EventArgs> CreateChangeAwaiter(int timeoutMs = 10_000)
        {
            return new EventAwaiter<DomainStore, EventArgs>(
                    (e) => Changed.Event += e,
                    (e) => Changed.Event -= e,
                    timeoutMs);
        }

        public IntercomAbonentsSubStore IntercomAbonents { get; private set; } = new IntercomAbonentsSubStore();
        public ServerConfigSubStore ServerConfig { get; private set; } = new ServerConfigSubStore();
        public UserSettingsSubStore UserSettings { get; private set; } = new UserSettingsSubStore();
        public SynIntercomGroupsSubStore SynIntercomGroups { get; private set; }

        /// <summary>
        /// Changed is created before the sub-stores that receive this store, and those sub-stores
        /// are built here rather than in initializers because they need this.
        /// </summary>
        public DomainStore()
        {
            Changed = new EventHandlerWithAccumulation<DomainStore, EventArgs>(this);
            Abonents = new AbonentsSubStore(this);
            Groups = new GroupsSubStore(this);
            SynIntercomGroups = new SynIntercomGroupsSubStore(this);
            ActiveUserParams = new ActiveUserParams();
        }
        /// <summary>
        /// Nullable comparison: null against null, or an unchanged value, returns without raising
        /// Changed, so the event fires only on a real change.
        /// </summary>
        public void ChangeToneFrequency(int? frequency)
        {
            if (frequency == this.ControllerToneFrequency)
                return;
            this.ControllerToneFrequency = frequency;
            Changed.Raise(EventArgs.Empty);
        }
        /// <summary>
        /// Only SessionId decides whether anything changed, so params with the same SessionId but
        /// other differing values are ignored. active_params must not be null, since its SessionId
        /// is read.
        /// </summary>
        public void ChangeActiveUserParams(ActiveUserParams active_params)
        {
            if (this.ActiveUserParams.SessionId == active_params.SessionId)
                return;
            this.ActiveUserParams = active_params;
            Changed.Raise(EventArgs.Empty);
        }

        /// <summary>
        /// The Changed handler object itself is kept, so DomainStore subscribers survive the reset.
        /// License and ControllerToneFrequency are left as they are.
        /// </summary>
        internal void Clear()
        {
            this.Devices = new DevicesSubStore();
            this.Groups = new GroupsSubStore(this);
            this.State = new StoreState();
            this.Abonents = new AbonentsSubStore(this);
            this.Boards = new OperatorBoardsSubStore();
            this.Users = new UsersSubStore();
            this.IntercomAbonents = new IntercomAbonentsSubStore();
            this.ServerConfig = new ServerConfigSubStore();
            this.UserSettings = new UserSettingsSubStore();
            this.SynIntercomGroups = new SynIntercomGroupsSubStore(this);
            this.ActiveUserParams = new ActiveUserParams();
            this.Changed.Raise(EventArgs.Empty);
        }
    }
    /// <summary>
    /// Holds groups by Id, counts all of them with no enabled filter, and enumerates them by Name.
    /// AddList runs its adds inside the StartAccamulate scope, which is disposed when the loop ends
    /// or when an Add throws.
    /// </summary>
    public class GroupsSubStore : IReadOnlyCollection<Group>
    {
        private ConcurrentDictionary<string, Group> _groups = new ConcurrentDictionary<string, Group>();
        private readonly DomainStore _store;

        public GroupsSubStore(DomainStore store)
        {
            Changed = new EventHandlerWithAccumulation<GroupsSubStore, EventArgs>(this);
            _store = store;
        }
        public EventHandlerWithAccumulation<GroupsSubStore, EventArgs> Changed { get; }
        public EventAwaiter<GroupsSubStore, EventArgs> CreateChangeAwaiter()
        {
            return new EventAwaiter<GroupsSubStore, EventArgs>(
                    (e) => Changed.Event += e,
                    (e) => Changed.Event -= e);
        }
        public int Count => _groups.Count;

        public IEnumerator<Group> GetEnumerator()
        {
            return _groups.Values.OrderBy(x => x.Name).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public Group GetById(string id)
        {
            if (string.IsNullOrEmpty(id))
                throw new Exception($"Не задан идентификатор группы");
            if (!_groups.TryGetValue(id, out Group group))
                throw new Exception($"Не найдено группа с идентификатором {id}");
            return group;
        }
        internal void Add(Group group)
        {
            // A duplicate Id throws, and no event is raised.
            if (!_groups.TryAdd(group.Id, group))
                throw new Exception($"Невозможно добавить группу с идентификатором {group.Id}");
            Changed.Raise(EventArgs.Empty);
        }
        internal void AddList(IEnumerable<Group> groups)
        {
            using (this.Changed.StartAccamulate())
                foreach (var group in groups)
                    this.Add(group);
        }
        internal void Remove(string id)
        {
            // Goes through _store on each call, so the check sees whichever AbonentsSubStore the
            // DomainStore holds now. A group referenced by any abonent cannot be removed, and
            // abonents with no group never match.
            if (_store.Abonents.Any(x => x.Group?.Id == id))
                throw new Exception($"Невозможно удалить группу с идентификатором { id }, т.к. существуют абоненты, которым она назначена");
            if (!_groups.TryRemove(id, out var group))
                throw new Exception($"Невозможно удалить группу с идентификатором {id}");
            Changed.Raise(EventArgs.Empty);
        }
    }
    /// <summary>
    /// Event payload for OperatorBoardsSubStore: the affected board and whether it was Added or
    /// Deleted.
    /// </summary>
    public class OperatorBoardsSubStoreChangedEventArgs
    {
        public enum ChangeType
        {
            Added,
            Deleted,
        }

        public OperatorBoard Board { get; }
        public ChangeType EventType { get; }

        public OperatorBoardsSubStoreChangedEventArgs(OperatorBoard board, ChangeType changeType)
        {
            this.Board = board;
            this.EventType = changeType;
        }
    }
    /// <summary>
    /// Tracks whether the store is usable. NotInited moves to Worked only through SetWorkedState,
    /// which raises no Changed event, while the error states store a message in ErrorMessage and
    /// raise Changed.
    /// </summary>
    public class StoreState
    {
        public enum StateEnum
        {
            NotInited,
            Worked,
            TempError,
            FatalError,
        }
        public EventHandlerWithAccumulation<StoreState, EventArgs> Changed { get; }
        private StateEnum _state;
        public StoreState()
        {
            Changed = new EventHandlerWithAccumulation<StoreState, EventArgs>(this);
        }
        public string ErrorMessage { get; private set; }
        public StateEnum GetState() => _state;
        internal void SetWorkedState()
        {
            // Allowed once, from NotInited; a second call, or a call after an error, throws.
            if (_state != StateEnum.NotInited)
                throw new Exception($"Невозможно изменить состояние хранилища, т.к. оно отличается он неинициализированного");
            _state = StateEnum.Worked;
        }
        /// <summary>
        /// Sets TempError from whatever state the store is in, replacing the message and raising
        /// Changed.
        /// </summary>
        internal void SetTempError()
        {
            ErrorMessage = "Отсутсвует соединение с Synapse сервисом";
            _state = StateEnum.TempError;

            Changed.Raise(EventArgs.Empty);
        }
        internal void ClearTempError()
        {
            // Worked is left untouched. TempError returns to Worked with the message cleared and
            // Changed raised. NotInited and FatalError cannot be cleared here and throw.
            switch (_state)
            {
                case StateEnum.NotInited:
                    throw new Exception($"Хранилище не проинициализировано");
                case StateEnum.Worked:
                    return;
                case StateEnum.TempError:
                    ErrorMessage = null;
                    _state = StateEnum.Worked;

                    Changed.Raise(EventArgs.Empty);
                    break;
                case StateEnum.FatalError:
                default:
                    throw new Exception($"Невозможно изменить состояние хранилища");
            }
        }
        /// <summary>
        /// Once this state is set, ClearTempError throws, so recovery does not go through it.
        /// </summary>
        internal void SetFatalError()
        {
            ErrorMessage = "Критичная ошибка взаимодействия с Synapse сервисом. Требуется перезапуск приложения";
            _state = StateEnum.FatalError;

            Changed.Raise(EventArgs.Empty);
        }
    }
    /// <summary>
    /// Holds operator boards by Id, enumerated by Title, plus Current, the board chosen for this
    /// workplace. AddList raises one Added event per board, with no accumulation scope.
    /// </summary>
    public class OperatorBoardsSubStore : IReadOnlyCollection<OperatorBoard>
    {
        public OperatorBoard Current { get; private set; }
        public EventHandlerWithAccumulation<OperatorBoardsSubStore, OperatorBoardsSubStoreChangedEventArgs> Changed { get; private set; }
        public EventAwaiter<OperatorBoardsSubStore, OperatorBoardsSubStoreChangedEventArgs> CreateChangeAwaiter()
        {
            return new EventAwaiter<OperatorBoardsSubStore, OperatorBoardsSubStoreChangedEventArgs>(
                    (e) => Changed.Event += e,
                    (e) => Changed.Event -= e);
        }
        private ConcurrentDictionary<string, OperatorBoard> _operatorBoards = new ConcurrentDictionary<string, OperatorBoard>();
        public OperatorBoardsSubStore()
        {
            Changed = new EventHandlerWithAccumulation<OperatorBoardsSubStore, OperatorBoardsSubStoreChangedEventArgs>(this);
        }
        public int Count => _operatorBoards.Count;

        public IEnumerator<OperatorBoard> GetEnumerator()
        {
            return _operatorBoards.Values.OrderBy(x => x.Title).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public OperatorBoard GetById(string id)
        {
            if (string.IsNullOrEmpty(id))
                throw new Exception($"Не задан идентификатор настройки поля");
            if (!_operatorBoards.TryGetValue(id, out OperatorBoard operatorBoard))
                throw new Exception($"Не найдено поле настройки с идентификатором {id}");
            return operatorBoard;
        }

        internal void Add(OperatorBoard board)
        {
            if (!_operatorBoards.TryAdd(board.Id, board))
                throw new Exception($"Невозможно добавить поле настройки с идентификатором {board.Id}");
            // The event carries the board, so handlers can tell which one was added.
            Changed.Raise(new OperatorBoardsSubStoreChangedEventArgs(board, OperatorBoardsSubStoreChangedEventArgs.ChangeType.Added));
        }
        internal void AddList(IEnumerable<OperatorBoard> boards)
        {
            foreach (var board in boards)
                this.Add(board);
        }
        internal void Remove(string id)
        {
            // The current board, matched by Id, cannot be removed; when no Current is set, any
            // stored id may be removed.
            if (Current != null && id == Current.Id)
                throw new Exception($"Конфигурация поля установлена на текущем рабочем месте и при этом происходит ее удаление. Операция не возможна");
            if (!_operatorBoards.TryRemove(id, out OperatorBoard operatorBoard))
                throw new Exception($"Невозможно удалить поле настройки с идентификатором {id}");
            Changed.Raise(new OperatorBoardsSubStoreChangedEventArgs(operatorBoard, OperatorBoardsSubStoreChangedEventArgs.ChangeType.Deleted));
        }
        /// <summary>
        /// Sets Current without checking that the board is in the collection, and raises no event.
        /// </summary>
        internal void SetCurrentBoard(OperatorBoard operatorBoard)
        {
            Current = operatorBoard;
        }
    }
    /// <summary>
    /// Holds intercom abonents by Id and enumerates them by Name. AddList runs inside
    /// StartAccamulate, and Changed carries only EventArgs.Empty, so handlers must read the
    /// collection again to see what changed.
    /// </summary>
    public class IntercomAbonentsSubStore : IReadOnlyCollection<IntercomAbonent>
    {
        private ConcurrentDictionary<string, IntercomAbonent> _abonents = new ConcurrentDictionary<string, IntercomAbonent>();

        public IntercomAbonentsSubStore()
        {
            Changed = new EventHandlerWithAccumulation<IntercomAbonentsSubStore, EventArgs>(this);
        }
        public EventHandlerWithAccumulation<IntercomAbonentsSubStore, EventArgs> Changed { get; }
        public int Count => _abonents.Count;

        public IEnumerator<IntercomAbonent> GetEnumerator()
        {
            return this._abonents.Values.OrderBy(x => x.Name).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        internal void Add(IntercomAbonent intercomAbonent)
        {
            // A duplicate Id throws before Changed is raised, so a failed add produces no event.
            if (!this._abonents.TryAdd(intercomAbonent.Id, intercomAbonent))
                throw new Exception($"Невозможно добавить абонента для технического соединения с идентификатором  {intercomAbonent.Id}");
            Changed.Raise(EventArgs.Empty);
        }
        internal void AddList(IEnumerable<IntercomAbonent> abonents)
        {
            using (this.Changed.StartAccamulate())
                foreach (var abonent in abonents)
                    this.Add(abonent);
        }
        public IntercomAbonent GetById(string id)
        {
            if (string.IsNullOrEmpty(id))
                throw new Exception($"Не задан идентификатор абонента технического соединения");
            if (!_abonents.TryGetValue(id, out IntercomAbonent abonent))
                throw new Exception($"Не найден абонент для технического соединения с идентификатором {id}");
            return abonent;
        }

        internal void Remove(string id)
        {
            // An unknown id throws, and nothing is raised.
            if (!_abonents.TryRemove(id, out IntercomAbonent abonent))
                throw new Exception($"Невозможно удалить абонента для технического соединения с идентификатором {id}");
            Changed.Raise(EventArgs.Empty);
        }

    }
}
