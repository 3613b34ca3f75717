/*
 * Holds a named group of typed abonent entries, whose Id and name must be non-empty. Update
 * replaces the data and raises Changed, which is the event CreateChangeAwaiter subscribes to.
 * Clone copies the current values and Equals compares them.
 */
using System;
using System.Collections.Generic;

namespace NorraTo.Domain.Models
{
    public class SynIntercomGroup
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public List<SynIntercomGroupAbonent> Abonents { get; set; }
        public EventHandlerWithAccumulation<SynIntercomGroup, EventArgs> Changed { get; private set; }


        public EventAwaiter<SynIntercomGroup, EventArgs> CreateChangeAwaiter()
        {
            return new EventAwaiter<SynIntercomGroup, EventArgs>(
                e => Changed.Event += e, e => Changed.Event -= e);
        }

        public SynIntercomGroup(string id, string name, string description, List<SynIntercomGroupAbonent> abonents)
        {
            // Changed is created before validation, so it is non-null on every constructed
            // instance.
            Changed = new EventHandlerWithAccumulation<SynIntercomGroup, EventArgs>(this);

            if (string.IsNullOrEmpty(id))
                throw new ArgumentException("Не задан идентификатор интерком группы", nameof(id));
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("Не задано название интерком группы", nameof(name));

            Id = id;
            Name = name;
            Description = description;
            // Description and abonents are stored without checks, but Equals and GetHashCode read
            // Abonents.Count and need it to be non-null.
            Abonents = abonents;
        }

        public void Update(string name, string description, List<SynIntercomGroupAbonent> abonents)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("Не задано название интерком группы", nameof(name));

            Name = name;
            Description = description;
            Abonents = abonents;

            // Raised on every successful call, even when the values are the same.
            Changed.Raise(EventArgs.Empty);
        }

        /// <summary>
        /// The clone gets a new Changed but the same Abonents list reference, so edits to that list
        /// show through both instances.
        /// </summary>
        public SynIntercomGroup Clone()
        {
            return new SynIntercomGroup(Id, Name, Description, Abonents);
        }


        /// <summary>
        /// Entries match on AbonentId and Type regardless of order, so [x, y] equals [y, x] when
        /// the counts agree.
        /// </summary>
        public override bool Equals(object obj)
        {
            var group = obj as SynIntercomGroup;

            return group != null
                && Id == group.Id
                && Name == group.Name
                && Description == group.Description
                && Abonents.Count == group.Abonents.Count
                && Abonents.TrueForAll(x => group.Abonents.Exists(y => x.AbonentId == y.AbonentId && x.Type == y.Type));
        }

        /// <summary>
        /// Only the abonent count is hashed, which keeps hashing consistent with order-independent
        /// equality.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 1056471363;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Id);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Description);
            hashCode = hashCode * -1521134295 + Abonents.Count;

            return hashCode;
        }
    }
}
