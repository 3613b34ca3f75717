/*
 * Holds a group's Id, a required name and an optional color, and raises Changed through an
 * accumulating wrapper whenever Update runs. Clone copies the three values into a fresh instance
 * with its own Changed wrapper, which has no subscribers. Equality covers all three fields.
 */
using System;
using System.Collections.Generic;

namespace NorraTo.Domain.Models
{
    /// <summary>
    /// Группа, для разделения контроллеров по задачам
    /// </summary>
    public class Group
    {
        /// <summary>
        /// Уникальный идентификатор
        /// </summary>
        public string Id { get; private set; }
        /// <summary>
        /// Название
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Цвет в шестнадцатиричном формате (0xFFFFFF), либо null
        /// </summary>
        public int? Color { get; private set; }

        //--------------------//--------------------

        /// <summary>
        /// Изменились свойства модели, например название или цвет
        /// </summary>
        public EventHandlerWithAccumulation<Group, EventArgs> Changed { get; private set; }

        /// <summary>
        /// No timeout is passed, so the awaiter waits until the next Changed.
        /// </summary>
        public EventAwaiter<Group, EventArgs> CreateChangeAwaiter()
        {
            return new EventAwaiter<Group, EventArgs>(s => Changed.Event += s, s => Changed.Event -= s);
        }

        //--------------------//--------------------

        public Group(string id, string name, int? color)
        {
            Changed = new EventHandlerWithAccumulation<Group, EventArgs>(this);
            if (string.IsNullOrEmpty(id))
                throw new ArgumentException("Не задан идентификатор группы", nameof(id));
            // Both id and name must be non-empty; a null color is allowed.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("Не задано название группы", nameof(name));

            Id = id;
            Name = name;
            Color = color;
        }

        /// <summary>
        /// Unlike the Device methods, this raises Changed on every call, even when name and color
        /// are unchanged. An empty name throws before anything is written.
        /// </summary>
        public void Update(string name, int? color)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("Не задано название группы", nameof(name));

            Name = name;
            Color = color;
            Changed.Raise(EventArgs.Empty);
        }

        /// <summary>
        /// Handlers attached to the source group are not carried over to the copy.
        /// </summary>
        public Group Clone()
        {
            return new Group(Id, Name, Color);
        }

        /// <summary>
        /// Names compare exactly, so null and empty differ. Colors compare as nullable ints, where
        /// null equals only null.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Group group &&
                   Id == group.Id &&
                   Name == group.Name &&
                   EqualityComparer<int?>.Default.Equals(Color, group.Color);
        }

        /// <summary>
        /// Hashes the same three fields that Equals compares, so equal groups get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = -337219602;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Id);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(Color);
            return hashCode;
        }
    }
}
