/*
 * Filter view model. It fills AbonentItems with one row per store abonent, in store order, and
 * starts with an empty HiddenAbonents list. Changes to CanSelectMasterAbonent are announced
 * through SetProperty.
 */
using NorraTo.Application.Store;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace NorraTo.Wpf.ViewModels
{
    public class AbonentsFilterVM : ViewModelBase
    {
        private readonly DomainStore _store;

        public ObservableCollection<AbonentView> AbonentItems { get; set; }

        public List<AbonentView> HiddenAbonents { get; set; }

        private bool _canSelectMasterAbonent;
        public bool CanSelectMasterAbonent
        {
            get => _canSelectMasterAbonent;
            set => SetProperty(ref _canSelectMasterAbonent, value);
        }

        public AbonentsFilterVM(DomainStore store)
        {
            _store = store;

            AbonentItems = new ObservableCollection<AbonentView>();
            HiddenAbonents = new List<AbonentView>();
            foreach (var a in _store.Abonents)
            {
                // Count + 1 is read before Add, so the first row gets 1, the second 2, and so on.
                AbonentItems.Add(new AbonentView(a, AbonentItems.Count + 1));
            }
        }
    }
}
