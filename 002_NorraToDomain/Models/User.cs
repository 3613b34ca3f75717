/*
 * Models an account with an Id, login, password and role, where Id and login must be non-empty.
 * Update and ChangePassword validate their input first, return quietly when nothing changes, and
 * otherwise raise Changed. Clone copies the values into a fresh instance, and Equals and
 * GetHashCode cover all four fields.
 */
using System;
using System.Collections.Generic;

namespace NorraTo.Domain.Models
{
    /// <summary>
    /// Operator is 0 and the default, and User is an alias for it.
    /// </summary>
    public enum UserRole
    {
        Operator,
        Admin,
        User = Operator
    }

    public class User
    {
        public string Id { get; private set; }
        public string Login { get; private set; }
        public string Password { get; private set; }
        public UserRole Role { get; private set; }
        public EventHandlerWithAccumulation<User, EventArgs> Changed { get; private set; }

        public EventAwaiter<User, EventArgs> CreateChangeAwaiter()
        {
            return new EventAwaiter<User, EventArgs>(e => Changed.Event += e, e => Changed.Event -= e);
        }

        public User(string id, string login, string password, UserRole role)
        {
            Changed = new EventHandlerWithAccumulation<User, EventArgs>(this);

            if (string.IsNullOrEmpty(id))
                throw new ArgumentException("Не задан идентификатор пользователя", nameof(id));
            if (string.IsNullOrEmpty(login))
                throw new ArgumentException("Не задан логин пользователя", nameof(login));

            Id = id;
            Login = login;
            // The constructor accepts a null or empty password, while ChangePassword rejects one.
            Password = password;
            Role = role;
        }

        public void Update(string login, UserRole role)
        {
            if (string.IsNullOrEmpty(login))
                throw new ArgumentException("Не задан логин пользователя", nameof(login));

            // An unchanged login and role return without raising Changed.
            if (Login == login && Role == role) return;
            Login = login;
            Role = role;

            Changed.Raise(EventArgs.Empty);
        }

        public void ChangePassword(string password)
        {
            if (string.IsNullOrEmpty(password))
                throw new ArgumentException("Не задан пароль пользователя", nameof(password));

            if (Password == password) return;
            Password = password;

            Changed.Raise(EventArgs.Empty);
        }

        /// <summary>
        /// The copy builds its own Changed, so handlers attached to this instance are not carried
        /// over.
        /// </summary>
        public User Clone()
        {
            return new User(Id, Login, Password, Role);
        }

        /// <summary>
        /// Password takes part in equality, so two users that differ only in password are unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var user = obj as User;
            return user != null &&
                   Id == user.Id &&
                   Login == user.Login &&
                   Password == user.Password &&
                   Role == user.Role;
        }

        /// <summary>
        /// Hashes the same four fields that Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = -480597469;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Id);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Login);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Password);
            hashCode = hashCode * -1521134295 + Role.GetHashCode();
            return hashCode;
        }

    }
}
