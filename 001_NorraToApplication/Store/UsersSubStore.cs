/*
 * Holds the known users in a thread-safe dictionary keyed by user Id, exposes them read-only in
 * Login order and tracks the current user separately. Add and Remove raise Changed after each
 * successful change, and CreateChangeAwaiter lets callers wait for that event.
 */
using NorraTo.Domain.Models;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace NorraTo.Application.Store
{
    public class UsersSubStore : IReadOnlyCollection<User>
    {
        /// <summary>
        /// Keyed by User.Id; TryAdd refuses duplicates.
        /// </summary>
        private ConcurrentDictionary<string, User> _users = new ConcurrentDictionary<string, User>();

        public UsersSubStore()
        {
            Changed = new EventHandlerWithAccumulation<UsersSubStore, EventArgs>(this);
        }

        public EventAwaiter<UsersSubStore, EventArgs> CreateChangeAwaiter()
        {
            return new EventAwaiter<UsersSubStore, EventArgs>(
                a => Changed.Event += a,
                a => Changed.Event -= a);
        }

        /// <summary>
        /// Set only through SetCurrentUser, which does not require the user to be in the
        /// dictionary.
        /// </summary>
        public User Current { get; private set; }
        public EventHandlerWithAccumulation<UsersSubStore, EventArgs> Changed { get; private set; }

        public int Count => _users.Count;

        public IEnumerator<User> GetEnumerator()
        {
            // Each enumeration sorts a snapshot of the values by Login: users with logins "b" and
            // "a" come back as "a", "b".
            return _users.Values
                .OrderBy(x => x.Login)
                .GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal void SetCurrentUser(User user)
        {
            Current = user ?? throw new ArgumentNullException(nameof(user));
        }

        public User GetById(string id)
        {
            // A null or empty id and an unknown id both throw instead of returning null.
            if (String.IsNullOrEmpty(id))
            {
                throw new Exception("Не задан идентификатор пользователя");
            }

            if (!_users.TryGetValue(id, out User user))
            {
                throw new Exception("Не найден пользователь с идентификатором " + id);
            }

            return user;
        }

        internal void Add(User user)
        {
            // A duplicate Id throws and Changed is not raised.
            if (!_users.TryAdd(user.Id, user))
            {
                throw new Exception("Невозможно добавить пользователя с идентификатором " + user.Id);
            }

            Changed.Raise(EventArgs.Empty);
        }

        internal void Remove(string id)
        {
            if (!_users.TryRemove(id, out _))
            {
                throw new Exception("Невозможно удалить группу с идентификатором " + id);
            }

            Changed.Raise(EventArgs.Empty);
        }

        internal void AddList(IEnumerable<User> users)
        {
            // Each user is added separately and raises its own Changed; a duplicate throws midway,
            // leaving the earlier users added.
            foreach (var user in users)
            {
                this.Add(user);
            }
        }
    }
}
