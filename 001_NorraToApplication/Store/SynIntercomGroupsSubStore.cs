/*
 * Keeps intercom groups keyed by Id in a concurrent dictionary and exposes them as a read-only
 * collection sorted by Name. Internal Add, AddList and Remove change the map and signal through
 * Changed, which callers can also await via CreateChangeAwaiter. A missing, duplicate or absent id
 * throws a plain Exception instead of returning a flag.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using NorraTo.Domain.Models;

namespace NorraTo.Application.Store
{
    public class SynIntercomGroupsSubStore : IReadOnlyCollection<SynIntercomGroup>
    {
        private readonly DomainStore _store;
        private ConcurrentDictionary<string, SynIntercomGroup> _groups = new ConcurrentDictionary<string, SynIntercomGroup>();

        public SynIntercomGroupsSubStore(DomainStore store)
        {
            Changed = new EventHandlerWithAccumulation<SynIntercomGroupsSubStore, EventArgs>(this);
            _store = store;
        }

        public EventHandlerWithAccumulation<SynIntercomGroupsSubStore, EventArgs> Changed { get; }

        /// <summary>
        /// Hands the awaiter a pair of delegates that attach and detach its handler on
        /// Changed.Event.
        /// </summary>
        public EventAwaiter<SynIntercomGroupsSubStore, EventArgs> CreateChangeAwaiter()
        {
            return new EventAwaiter<SynIntercomGroupsSubStore, EventArgs>(e => Changed.Event += e, e => Changed.Event -= e);
        }
        
        public int Count => _groups.Count;

        public IEnumerator<SynIntercomGroup> GetEnumerator()
        {
            // Each enumeration sorts the current values by Name, so order follows names, not
            // insertion; Count is read separately and can differ if groups change between calls.
            return _groups.Values.OrderBy(x=>x.Name).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public SynIntercomGroup GetById(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new Exception("Не задан идентификатор интерком группы");
            }

            if (!_groups.TryGetValue(id, out var target))
            {
                throw new Exception($"Не найдена интерком группа с идентификатором {id}");
            }

            return target;
        }

        internal void Add(SynIntercomGroup group)
        {
            // TryAdd rejects a repeated Id, so the exception is thrown and Changed is not raised
            // for that group.
            if (!_groups.TryAdd(group.Id, group))
            {
                throw new Exception($"Невозможно добавить интерком группу с идентификатором {group.Id}");
            }

            Changed.Raise(EventArgs.Empty);
        }

        internal void AddList(IEnumerable<SynIntercomGroup> groups)
        {
            // Each Add still calls Changed.Raise; the StartAccamulate scope is disposed when the
            // loop ends or when an Add throws, and groups added before a duplicate stay in the
            // map.
            using (Changed.StartAccamulate())
            {
                foreach (var group in groups)
                {
                    Add(group);
                }
            }
        }
        
        internal void Remove(string id)
        {
            if (!_groups.TryRemove(id, out _))
            {
                throw new Exception($"Невозможно удалить интерком группу с идентификатором {id}");
            }

            Changed.Raise(EventArgs.Empty);
        }
    }
}
