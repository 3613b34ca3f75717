/*
 * View-model wrappers that present intercom devices and their subscribers in one WPF list through
 * a shared base type. A device view clones the device and builds one subscriber view per
 * subscriber, marking each available by the optional predicate, or unavailable without one. A
 * device counts as available when any of its subscriber views is. Only subscriber views keep a
 * checked state and raise an event when it changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using NorraTo.Domain.Models;

namespace NorraTo.Wpf.ViewModels
{
    public abstract class IntercomItemView
    {
        public virtual string Id { get; }
        public virtual string Title { get; }
        public virtual string Group { get; }
        public virtual string Alias { get; }
        public virtual bool Available { get; }
        public virtual bool IsDevice { get; }
        public virtual bool IsChecked { get; set; }
    }

    public class IntercomDeviceView : IntercomItemView
    {
        public IntercomDeviceView(Device device, Func<Abonent, bool> filter = null)
        {
            Device = device.Clone();

            // Availability is fixed here: filter runs once per subscriber and is not evaluated
            // again later.
            if (filter != null) Abonents = new ObservableCollection<IntercomAbonentView>(Device.Abonents.Select(x => new IntercomAbonentView(x, filter(x))));
            else Abonents = new ObservableCollection<IntercomAbonentView>(Device.Abonents.Select(x => new IntercomAbonentView(x, false)));
        }

        public Device Device { get; private set; }
        public ObservableCollection<IntercomAbonentView> Abonents { get; set; }

        public override string Id => Device.Id;
        public override string Title => Device.Title;
        public override string Group => "";
        public override string Alias => "";
        /// <summary>
        /// True as soon as one subscriber view reports available; an empty Abonents collection
        /// gives false.
        /// </summary>
        public override bool Available => Abonents.FirstOrDefault(x => x.Available) != null;
        public override bool IsDevice => true;
        /// <summary>
        /// Devices cannot be checked: the getter always returns false and assignments are ignored.
        /// </summary>
        public override bool IsChecked
        {
            get { return false; }
            set { }
        }
    }

    public class IntercomAbonentView : IntercomItemView
    {
        private bool _abonentAvailable;
        private bool _isChecked;

        public event IntercomAbonentCheckedChange OnIntercomAbonentCheckedChange;

        public IntercomAbonentView(Abonent abonent, bool available)
        {
            Abonent = abonent.Clone();
            _abonentAvailable = available;
            _isChecked = false;
        }

        public Abonent Abonent { get; private set; } 

        public override string Id => Abonent.Id;
        public override string Title => Abonent.Title;
        /// <summary>
        /// Null when the subscriber has no group.
        /// </summary>
        public override string Group => Abonent.Group?.Name;
        public override string Alias => Abonent.Alias;
        public override bool Available => _abonentAvailable;
        public override bool IsDevice => false;
        public override bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Setting the current value returns early, so the event fires only on a real
                // change, e.g. false to true but not true to true.
                if (value == _isChecked) return;

                _isChecked = value;
                // Handlers receive this view, so they can tell which subscriber changed.
                if (OnIntercomAbonentCheckedChange != null) OnIntercomAbonentCheckedChange(this);
            }
        }
    }
}
