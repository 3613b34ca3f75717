/*
 * Holds one intercom party with a required Id and a name, type and call state that change only
 * through Update and SetState. Both methods report through Changed, and CreateChangeAwaiter
 * subscribes to that same event. Equality and hashing cover all four values, so two instances
 * built from the same data compare equal.
 */
using System;
using System.Collections.Generic;

namespace NorraTo.Domain.Models
{
    public class IntercomAbonent
    {
        public string Id { get; private set; }
        public string Name { get; private set; }
        public IntercomAbonentType Type { get; private set; }
        public IntercomCallState CallState { get; private set; }

        public EventHandlerWithAccumulation<IntercomAbonent, EventArgs> Changed { get; private set; }

        public IntercomAbonent(string id, IntercomAbonentType type, string name)
        {
            Changed = new EventHandlerWithAccumulation<IntercomAbonent, EventArgs>(this);

            if (string.IsNullOrEmpty(id))
                throw new ArgumentException("Не задан идентификатор технического соединения", nameof(id));

            Id = id;
            Type = type;
            // A null or empty name falls back to Id, so id "A7" with name "" gives Name "A7";
            // CallState stays at Off, the enum default.
            Name = string.IsNullOrEmpty(name) ? id : name;
        }

        public void Update(string name, IntercomAbonentType type)
        {
            if (Type != type)
            {
                Type = type;
            }
            // No fallback to Id applies here, so name is stored as given, and Changed is raised
            // even when nothing differs.
            Name = name;

            Changed.Raise(EventArgs.Empty);
        }

        public void SetState(IntercomCallState callState)
        {
            // Returning early keeps Changed quiet when the requested state is already current.
            if (CallState == callState) return;

            CallState = callState;

            Changed.Raise(EventArgs.Empty);
        }

        public EventAwaiter<IntercomAbonent, EventArgs> CreateChangeAwaiter(int timeoutMs = 0)
        {
            return new EventAwaiter<IntercomAbonent, EventArgs>(e => Changed.Event += e, e => Changed.Event -= e, timeoutMs);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is IntercomAbonent connection)) return false;

            return Id == connection.Id &&
                   Name == connection.Name &&
                   Type == connection.Type &&
                   CallState == connection.CallState;
        }

        /// <summary>
        /// Combines the same four fields that Equals uses, so the value changes whenever Update or
        /// SetState alters any of them.
        /// </summary>
        public override int GetHashCode()
        {
            return (((unchecked(1248392261 * -1521134295) + EqualityComparer<string>.Default.GetHashCode(Id)) * -1521134295 +
                EqualityComparer<string>.Default.GetHashCode(Name)) * -1521134295 +
            Type.GetHashCode()) * -1521134295 +
            CallState.GetHashCode();
        }
    }
}
