/*
 * Keeps the store's devices keyed by Id and offers two views of them: enumeration and Count see
 * only enabled devices, ordered by OrderNumber, while GetFullList returns every device. Add and
 * Remove are internal. Each of them raises ChangedFullList, and also raises Changed when the
 * device is enabled, so Changed subscribers hear only about devices they can enumerate.
 * DeviceListOrderChanged raises a Sorted event on ChangedFullList alone.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using NorraTo.Domain.Models;

namespace NorraTo.Application.Store
{
    /// <summary>
    /// Device is null for the Sorted event raised by DeviceListOrderChanged, so handlers must allow
    /// for that.
    /// </summary>
    public class DevicesSubStoreChangedEventArgs
    {
        /// <summary>
        /// Changed and Removed are aliases with the same values as Sorted and Deleted, so EventType
        /// == ChangeType.Changed is true for every Sorted event.
        /// </summary>
        public enum ChangeType
        {
            Added,
            Deleted,
            Sorted,
            Changed = Sorted,
            Removed = Deleted
        }

        public Device Device { get; }
        public ChangeType EventType { get; }

        public DevicesSubStoreChangedEventArgs(Device device, ChangeType changeType)
        {
            this.Device = device;
            this.EventType = changeType;
        }

    }
    public class DevicesSubStore : IReadOnlyCollection<Device>
    {
        public EventHandlerWithAccumulation<DevicesSubStore, DevicesSubStoreChangedEventArgs> Changed { get; private set; }
        public EventHandlerWithAccumulation<DevicesSubStore, DevicesSubStoreChangedEventArgs> ChangedFullList { get; private set; }
        
        private ConcurrentDictionary<string, Device> _devices = new ConcurrentDictionary<string, Device>();
        public DevicesSubStore()
        {
            Changed = new EventHandlerWithAccumulation<DevicesSubStore, DevicesSubStoreChangedEventArgs>(this);
            ChangedFullList = new EventHandlerWithAccumulation<DevicesSubStore, DevicesSubStoreChangedEventArgs>(this);
        }
        public EventAwaiter<DevicesSubStore, DevicesSubStoreChangedEventArgs> CreateChangeFullListAwaiter()
        {
            return new EventAwaiter<DevicesSubStore, DevicesSubStoreChangedEventArgs>(
                    (e) => ChangedFullList.Event += e,
                    (e) => ChangedFullList.Event -= e);
        }
        /// <summary>
        /// Counts only enabled devices, to match what enumeration yields, so it can be smaller than
        /// the number stored.
        /// </summary>
        public int Count => _devices.Values.Count(x => x.Enabled);

        public IEnumerator<Device> GetEnumerator()
        {
            return _devices.Values.Where(x => x.Enabled).OrderBy(x => x.OrderNumber).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IReadOnlyCollection<Device> GetFullList()
        {
            // Enabled devices come first, then disabled ones, each ordered by OrderNumber. For
            // example, enabled 2, disabled 1 and enabled 5 come out as enabled 2, enabled 5,
            // disabled 1. The result is a new list built by ToList.
            return _devices.Values.OrderBy(x => x.Enabled ? 1 : 2).ThenBy(x => x.OrderNumber).ToList();
        }
        /// <summary>
        /// Throws on an empty id, on an unknown id, or, by default, on a disabled device; pass
        /// onlyEnabled false to fetch disabled devices too.
        /// </summary>
        public Device GetById(string id, bool onlyEnabled = true)
        {
            if (string.IsNullOrEmpty(id))
                throw new Exception($"Не задан идентификатор устройства");
            if (!_devices.TryGetValue(id, out Device device))
                throw new Exception($"Не найдено устройство с идентификатором {id}");
            if (onlyEnabled && !device.Enabled)
                throw new Exception($"Устройство не доступно для работы");
            return device;
        }

        internal void Add(Device device)
        {
            // The new device's abonent ids are compared with those of every stored device, and
            // Intersect yields each shared id once. For example, stored abonents 1 and 2 against
            // new ones 2 and 3 give 2, and the add is refused before anything is inserted.
            var intersections = _devices.SelectMany(dev => dev.Value.Abonents, (dev, abn) => abn.Id)
                                        .Intersect(device.Abonents.Select(x => x.Id));
            if (intersections.Count() > 0)
            {
                var names = String.Join(", ", intersections);
                throw new Exception($"Обнаружены дубликаты идентификаторов абонентов: {names}");
            }
            // A device whose Id is already stored is refused, and no event is raised.
            if (!_devices.TryAdd(device.Id, device))
                throw new Exception($"Невозможно добавить устройство с идентификатором {device.Id}");
            if (device.Enabled)
                Changed.Raise(new DevicesSubStoreChangedEventArgs(device, DevicesSubStoreChangedEventArgs.ChangeType.Added));

            ChangedFullList.Raise(new DevicesSubStoreChangedEventArgs(device, DevicesSubStoreChangedEventArgs.ChangeType.Added));
        }
        /// <summary>
        /// Raises events device by device with no accumulation scope; if one device throws, those
        /// added before it stay in the store.
        /// </summary>
        internal void AddList(IEnumerable<Device> devices)
        {
            foreach (var device in devices)
                this.Add(device);
        }
        internal void Remove(string id)
        {
            if (!_devices.TryRemove(id, out Device device))
                throw new Exception($"Невозможно удалить устройство с идентификатором {id}");
            if (device.Enabled)
                Changed.Raise(new DevicesSubStoreChangedEventArgs(device, DevicesSubStoreChangedEventArgs.ChangeType.Deleted));

            ChangedFullList.Raise(new DevicesSubStoreChangedEventArgs(device, DevicesSubStoreChangedEventArgs.ChangeType.Deleted));
        }
        /// <summary>
        /// No device is attached, and Changed is not raised, so only full-list subscribers learn
        /// that the order changed.
        /// </summary>
        public void DeviceListOrderChanged()
        {
            ChangedFullList.Raise(new DevicesSubStoreChangedEventArgs(null, DevicesSubStoreChangedEventArgs.ChangeType.Sorted));
        }

    }

}
