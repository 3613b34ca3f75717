/*
 * Models a controller as a mutable entity whose fields change only through its Update and Change
 * methods, each of which writes and raises Changed only when some incoming value differs from the
 * stored one. Abonents sit in a concurrent dictionary keyed by abonent Id. Each added abonent's
 * connection events feed a second dictionary of the communications this device takes part in, and
 * IsConnectedWith intersects that dictionary with another device's. Changes are announced through
 * EventHandlerWithAccumulation wrappers, so a caller can open an accumulation window and get one
 * event for a batch, or wrap the next event in an EventAwaiter for a one-shot async wait.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace NorraTo.Domain.Models
{
    /// <summary>
    /// Устройство - контроллер
    /// </summary>
    public class Device
    {
        /// <summary>
        /// Уникальный сетевой идентификатор устройства
        /// </summary>
        public string Id { get; private set; }
        /// <summary>
        /// Человеко-понятный номер
        /// </summary>
        public string Title { get; private set; }
        /// <summary>
        /// Произвольный комментарий пользователя
        /// </summary>
        public string Comment { get; private set; }
        /// <summary>
        /// Автоматически поддерживать работу с этим устройством
        /// </summary>
        public bool Enabled { get; private set; }
        /// <summary>
        /// Статус устройства
        /// </summary>
        public DeviceState State { get; private set; }
        /// <summary>
        /// Порядковый номер контроллера в системе
        /// </summary>
        public int OrderNumber { get; private set; }
        /// <summary>
        /// IP адрес контроллера
        /// </summary>
        public string IpAddr { get; private set; }
        /// <summary>
        /// Дополнительный IP адрес контроллера
        /// </summary>
        public string IpAddr2 { get; private set; }
        /// <summary>
        /// Версия ПО
        /// </summary>
        public string SoftwareVersion { get; private set; }
        /// <summary>
        /// Версия прошивки
        /// </summary>
        public string HardwareFirmware { get; private set; }
        /// <summary>
        /// Версия прошивки
        /// </summary>
        public string FrontPanelFirmware { get; private set; }
        /// <summary>
        /// Состояние связности сегментов синтеза А1
        /// </summary>
        public DeviceState ConnectionStateA1 { get; private set; }
        /// <summary>
        /// Состояние связности сегментов синтеза А2
        /// </summary>
        public DeviceState ConnectionStateA2 { get; private set; }
        /// <summary>
        /// Состояние связности сегментов синтеза B1
        /// </summary>
        public DeviceState ConnectionStateB1 { get; private set; }
        /// <summary>
        /// Состояние связности сегментов синтеза B2
        /// </summary>
        public DeviceState ConnectionStateB2 { get; private set; }
        /// <summary>
        /// Текст сообщения о последней ошибке
        /// </summary>
        public string ErrorMsg { get; private set; }
        /// <summary>
        /// Тип устройства
        /// </summary>
        public DeviceTypes Type { get; private set; }
        /// <summary>
        /// Тип подключенных абонентов к устройству
        /// </summary>
        public SynIntercomAbonentTypes AbonentType => Type == DeviceTypes.TR804 ? SynIntercomAbonentTypes.GatewayChannel : SynIntercomAbonentTypes.Abonent;
        /// <summary>
        /// Список активных подключенных абонентов
        /// </summary>
        public IReadOnlyCollection<Abonent> Abonents => _abonents.Values.OrderBy(x => x.OrderNumber).ToList();

        //--------------------//--------------------

        /// <summary>
        /// События изменения состава абонентов данного устройства.
        /// Не всегда активных!
        /// </summary>
        public EventHandlerWithAccumulation<Device, DeviceAbonentsChangedEventArgs> AbonentsChanged { get; private set; }
        /// <summary>
        /// Конфигурация устройства, кроме состава абонентов (см ссылку)
        /// </summary>
        public EventHandlerWithAccumulation<Device, EventArgs> Changed { get; private set; }

        /// <summary>
        /// Waits for the next AbonentsChanged with no time limit, since the awaiter gets the
        /// default timeout of 0. The subscription starts at construction, so create the awaiter
        /// before triggering the change.
        /// </summary>
        public EventAwaiter<Device, DeviceAbonentsChangedEventArgs> CreateDeviceAbonentsChangeAwaiter()
        {
            return new EventAwaiter<Device, DeviceAbonentsChangedEventArgs>(s => AbonentsChanged.Event += s, s => AbonentsChanged.Event -= s);
        }

        /// <summary>
        /// Unlike the abonents awaiter, this one faults with TimeoutException if no Changed arrives
        /// within timeout milliseconds, which is 10 s by default. A value of 0 or less waits
        /// without limit.
        /// </summary>
        public EventAwaiter<Device, EventArgs> CreateDeviceChangeAwaiter(int timeout = 10000)
        {
            return new EventAwaiter<Device, EventArgs>(s => Changed.Event += s, s => Changed.Event -= s, timeout);
        }

        //--------------------//--------------------

        private readonly ConcurrentDictionary<string, Abonent> _abonents = new ConcurrentDictionary<string, Abonent>();

        /// <summary>
        /// Связи между абонентами (т.е. наборы параметров для создания/обрыва связи между устройствами) 
        /// </summary>
        private readonly ConcurrentDictionary<string, Communication> _communications = new ConcurrentDictionary<string, Communication>();

        /// <summary>
        /// Optional arguments default to no versions and no error text, all four connection states
        /// Disconnected, and type None.
        /// </summary>
        public Device(string id, string title, string comment, bool enabled, DeviceState state, int orderNumber, string ipAddr, string ipAddr2,
            string softwareVersion = null, string hardwareFirmware = null, string frontPanelFirmware = null,
            DeviceState connectionStateA1 = DeviceState.Disconnected, DeviceState connectionStateA2 = DeviceState.Disconnected, DeviceState connectionStateB1 = DeviceState.Disconnected, DeviceState connectionStateB2 = DeviceState.Disconnected,
            string errorMsg = null, DeviceTypes deviceType = DeviceTypes.None)
        {
            AbonentsChanged = new EventHandlerWithAccumulation<Device, DeviceAbonentsChangedEventArgs>(this);
            Changed = new EventHandlerWithAccumulation<Device, EventArgs>(this);
            // A null or empty id throws ArgumentException. No other argument is validated, so
            // title, addresses and versions may be null.
            if (string.IsNullOrEmpty(id)) throw new ArgumentException("Не задан идентификатор устройства", nameof(id));

            Id = id;
            Title = title;
            Comment = comment;
            Enabled = enabled;
            State = state;
            OrderNumber = orderNumber;
            IpAddr = ipAddr;
            IpAddr2 = ipAddr2;
            SoftwareVersion = softwareVersion;
            HardwareFirmware = hardwareFirmware;
            FrontPanelFirmware = frontPanelFirmware;
            ConnectionStateA1 = connectionStateA1;
            ConnectionStateA2 = connectionStateA2;
            ConnectionStateB1 = connectionStateB1;
            ConnectionStateB2 = connectionStateB2;
            ErrorMsg = errorMsg;
            Type = deviceType;
        }

        /// <summary>
        /// Registers an abonent that must already point to this device: its Device Id must match
        /// this Id. An abonent Id that is already present throws instead of replacing the existing
        /// entry.
        /// </summary>
        public void AddAbonent(Abonent abonent)
        {
            if (abonent.Device.Id != Id) throw new ArgumentException("Абонент " + abonent.Id + " не относится к данному устройству " + Id, nameof(Id));
            if (!_abonents.TryAdd(abonent.Id, abonent)) throw new Exception("Невозможно добавить абонента с идентификатором " + abonent.Id + " в устройство " + Id);
            // The abonent's current communication is recorded before the handler is attached, so
            // an abonent that arrives already connected is counted at once. Later changes come
            // through AbonentConnectionChanged_Event.
            StoreAbonentConnection(abonent);
            abonent.ConnectionChanged.Event += AbonentConnectionChanged_Event;
            // Each call builds a new args object. While AbonentsChanged is accumulating, a second
            // raise with a different args instance throws, because DeviceAbonentsChangedEventArgs
            // keeps reference equality.
            AbonentsChanged.Raise(new DeviceAbonentsChangedEventArgs(abonent, DeviceAbonentsChangedEventArgs.ChangeType.Added));
        }

        /// <summary>
        /// Returns true if any communication Id is held by both devices. For example, this device
        /// holds c1 and c2 and the other holds c2, so the result is true. If either side has no
        /// communications, the result is false.
        /// </summary>
        public bool IsConnectedWith(Device device)
        {
            foreach (var c in _communications)
            {
                if (device._communications.ContainsKey(c.Key)) return true;
            }

            return false;
        }

        /// <summary>
        /// Re-evaluates the sender's communication on every ConnectionChanged, whether the abonent
        /// gained a communication or lost one.
        /// </summary>
        private void AbonentConnectionChanged_Event(Abonent sender, EventArgs args)
        {
            StoreAbonentConnection(sender);
        }

        /// <summary>
        /// Example: communication c links abonents a1 and a2 of this device and b1 of another
        /// device. When a1 drops its communication, a2 still has one, so c is kept. When a2 drops
        /// as well, c is removed, regardless of b1's state.
        /// </summary>
        private void StoreAbonentConnection(Abonent abonent)
        {
            var communication = abonent.Communication;
            // TryAdd keeps the first instance stored under a communication Id, so a repeated
            // report of the same communication changes nothing.
            if (communication != null)
            {
                // 1. Именно по текущему абоненту платы произошло событие  однозначный последний
                _communications.TryAdd(communication.Id, communication);
            }
            else
            {
                // 2. Абонент отсоединил плату, что тоже событие.
                var c = _communications.Values.FirstOrDefault(x => x.Abonents.Contains(abonent));
                // Only the first communication found that lists this abonent is considered.
                // Abonents belonging to other devices are skipped by the a.Device != this test, so
                // their connections never keep the entry alive.
                if (c != null &&
                    c.Abonents.All(a => a.Device != this || a.Communication == null))
                {
                    // Больше в коммуникации этого устройства не остался
                    _communications.TryRemove(c.Id, out Communication _);
                }
            }
        }

        /// <summary>
        /// Обновляет основные поля устройства (информацию о состоянии справочно)
        /// </summary>
        /// <param name="title"></param>
        /// <param name="comment"></param>
        public void Update(string title, string comment)
        {
            // Raises Changed once when either the title or the comment differs. Equal values raise
            // nothing.
            if (Title != title || Comment != comment)
            {
                Title = title;
                Comment = comment;
                Changed.Raise(EventArgs.Empty);
            }
        }

        public void ChangeState(DeviceState state)
        {
            if (State != state)
            {
                State = state;
                Changed.Raise(EventArgs.Empty);
            }
        }

        public void ChangeConnectionState(DeviceState stateA1, DeviceState stateA2, DeviceState stateB1, DeviceState stateB2)
        {
            // All four states are written together, and one Changed is raised if any of them
            // differs. For example, changing only B2 still raises exactly one event.
            if (ConnectionStateA1 != stateA1 || ConnectionStateA2 != stateA2 || ConnectionStateB1 != stateB1 || ConnectionStateB2 != stateB2)
            {
                ConnectionStateA1 = stateA1;
                ConnectionStateA2 = stateA2;
                ConnectionStateB1 = stateB1;
                ConnectionStateB2 = stateB2;
                Changed.Raise(EventArgs.Empty);
            }
        }

        public void ChangeVersion(string softwareVersion, string hardwareFirmware, string frontPanelFirmware)
        {
            // String comparison is exact here, so replacing null with an empty string counts as a
            // change and raises Changed, even though Equals treats the two as equal.
            if (SoftwareVersion != softwareVersion || HardwareFirmware != hardwareFirmware || FrontPanelFirmware != frontPanelFirmware)
            {
                SoftwareVersion = softwareVersion;
                HardwareFirmware = hardwareFirmware;
                FrontPanelFirmware = frontPanelFirmware;
                Changed.Raise(EventArgs.Empty);
            }
        }

        public void ChangeIP(string ipAddr, string ipAddr2)
        {
            if (IpAddr != ipAddr || IpAddr2 != ipAddr2)
            {
                IpAddr = ipAddr;
                IpAddr2 = ipAddr2;
                Changed.Raise(EventArgs.Empty);
            }
        }

        public void ChangeOrder(int orderNumber)
        {
            if (orderNumber != OrderNumber)
            {
                OrderNumber = orderNumber;
                Changed.Raise(EventArgs.Empty);
            }
        }

        public void ChangeEnable(bool enable)
        {
            if (Enabled != enable)
            {
                Enabled = enable;
                Changed.Raise(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Passing null clears the message and raises Changed unless the stored message was already
        /// null.
        /// </summary>
        public void ChangeErrorMsg(string errorMsg)
        {
            if (ErrorMsg != errorMsg)
            {
                ErrorMsg = errorMsg;
                Changed.Raise(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Уведомляет о том, что кто-то (не ссылка) поменял порядко абонентов в списке Abonents
        /// </summary>
        public void AbonentsListOrderChanged()
        {
            // Raises a Sorted change with a null Abonent, so AbonentsChanged handlers must not
            // assume Abonent is set.
            AbonentsChanged.Raise(new DeviceAbonentsChangedEventArgs(null, DeviceAbonentsChangedEventArgs.ChangeType.Sorted));
        }

        /// <summary>
        /// Scalar fields are copied, while the same Abonent instances are shared by reference. The
        /// clone gets new event wrappers, so handlers attached to the source do not follow it.
        /// </summary>
        public Device Clone()
        {
            var d = new Device(Id, Title, Comment, Enabled, State, OrderNumber, IpAddr, IpAddr2,
                SoftwareVersion, HardwareFirmware, FrontPanelFirmware, ConnectionStateA1, ConnectionStateA2, ConnectionStateB1, ConnectionStateB2, ErrorMsg, Type);

            foreach (var abonent in _abonents)
            {
                d._abonents.TryAdd(abonent.Key, abonent.Value);
                // Communications are rebuilt from each abonent's current state rather than copied.
                // The clone never subscribes to ConnectionChanged, so its communication set stays
                // a snapshot.
                d.StoreAbonentConnection(abonent.Value);
            }

            return d;
        }

        /// <summary>
        /// Null and empty strings count as equal for every optional text field, while Id must match
        /// exactly. Abonents are compared in OrderNumber order using Abonent's own equality, and
        /// communications are not compared at all.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Device device &&
                   Id == device.Id &&
                   (Title == device.Title || string.IsNullOrEmpty(Title) && string.IsNullOrEmpty(device.Title)) &&
                   (Comment == device.Comment || string.IsNullOrEmpty(Comment) && string.IsNullOrEmpty(device.Comment)) &&
                   Enabled == device.Enabled &&
                   State == device.State &&
                   OrderNumber == device.OrderNumber &&
                   (IpAddr == device.IpAddr || string.IsNullOrEmpty(IpAddr) && string.IsNullOrEmpty(device.IpAddr)) &&
                   (IpAddr2 == device.IpAddr2 || string.IsNullOrEmpty(IpAddr2) && string.IsNullOrEmpty(device.IpAddr2)) &&
                   Abonents.SequenceEqual(device.Abonents) &&
                   (SoftwareVersion == device.SoftwareVersion || string.IsNullOrEmpty(SoftwareVersion) && string.IsNullOrEmpty(device.SoftwareVersion)) &&
                   (HardwareFirmware == device.HardwareFirmware || string.IsNullOrEmpty(HardwareFirmware) && string.IsNullOrEmpty(device.HardwareFirmware)) &&
                   (FrontPanelFirmware == device.FrontPanelFirmware || string.IsNullOrEmpty(FrontPanelFirmware) && string.IsNullOrEmpty(device.FrontPanelFirmware)) &&
                   ConnectionStateA1 == device.ConnectionStateA1 &&
                   ConnectionStateA2 == device.ConnectionStateA2 &&
                   ConnectionStateB1 == device.ConnectionStateB1 &&
                   ConnectionStateB2 == device.ConnectionStateB2 &&
                   (ErrorMsg == device.ErrorMsg || string.IsNullOrEmpty(ErrorMsg) && string.IsNullOrEmpty(device.ErrorMsg)) &&
                   Type == device.Type;
        }

        /// <summary>
        /// The products overflow int and wrap around, as arithmetic is unchecked by default. Each
        /// string falls back to "" so that null and empty hash alike, which matches how Equals
        /// treats them.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 333729011;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Id);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Title ?? "");
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Comment ?? "");
            hashCode = hashCode * -1521134295 + Enabled.GetHashCode();
            hashCode = hashCode * -1521134295 + State.GetHashCode();
            hashCode = hashCode * -1521134295 + OrderNumber.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(IpAddr ?? "");
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(IpAddr2 ?? "");
            // Only the abonent count is hashed. Equal devices have equal sorted abonent sequences,
            // and therefore equal counts.
            hashCode = hashCode * -1521134295 + _abonents.Count;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(SoftwareVersion ?? "");
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(HardwareFirmware ?? "");
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(FrontPanelFirmware ?? "");
            hashCode = hashCode * -1521134295 + ConnectionStateA1.GetHashCode();
            hashCode = hashCode * -1521134295 + ConnectionStateA2.GetHashCode();
            hashCode = hashCode * -1521134295 + ConnectionStateB1.GetHashCode();
            hashCode = hashCode * -1521134295 + ConnectionStateB2.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ErrorMsg ?? "");
            hashCode = hashCode * -1521134295 + Type.GetHashCode();
            return hashCode;
        }

        public override string ToString()
        {
            return Id;
        }
    }

    /// <summary>
    /// Аргументы изменения состава абонентов в устройстве
    /// </summary>
    public class DeviceAbonentsChangedEventArgs
    {
        /// <summary>
        /// Тип изменения состава абонентов
        /// </summary>
        public enum ChangeType
        {
            /// <summary>
            /// Added comes from AddAbonent; Sorted comes from AbonentsListOrderChanged.
            /// </summary>
            Added, Sorted
        }

        /// <summary>
        /// Null when EventType is Sorted, since a reorder concerns no single abonent.
        /// </summary>
        public Abonent Abonent { get; }
        public ChangeType EventType { get; }
        public DeviceAbonentsChangedEventArgs(Abonent abonent, ChangeType changeType)
        {
            Abonent = abonent;
            EventType = changeType;
        }
    }
}
