/*
 * Typed group view model that pairs a domain group with an observable list of item view models,
 * and passes removal down to each item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace NorraTo.Wpf.ViewModels
{
    public abstract class MonitoringGroupBaseVM<TItem, TDomainItem> : MonitoringGroupBaseVM
        where TItem : MonitoringItemBaseVM
    {
        public TDomainItem Item { get; protected set; }

        public string GroupId
        {
            get => _groupId;
            set => SetProperty(ref _groupId, value);
        }
        
        private string _groupId;

        public ObservableCollection<TItem> Items
        {
            get => _items;
            private set => SetProperty(ref _items, value);
        }

        private ObservableCollection<TItem> _items;

        /// <summary>
        /// A null list yields an empty collection, so Items is never null after construction;
        /// otherwise the given items are placed into a new ObservableCollection.
        /// </summary>
        public MonitoringGroupBaseVM(List<TItem> items)
        {
            if (items == null)
            {
                Items = new ObservableCollection<TItem>();
                return;
            }
            Items = new ObservableCollection<TItem>(items);
        }

        /// <summary>
        /// Asks every item to run its own pre-removal steps; the items themselves stay in the
        /// collection.
        /// </summary>
        public virtual void Remove()
        {
            foreach (var item in Items)
            {
                item.Remove();
            }
        }
    }
}
