/*
 * Exposes the abonents of the store's devices as a read-only collection by flattening each
 * device's Abonents list on demand. Every public member passes false to Abonents, so enumeration,
 * Count and GetById all read Devices.GetFullList() and rebuild the sequence on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NorraTo.Domain.Models;

namespace NorraTo.Application.Store
{
    public class AbonentsSubStore : IReadOnlyCollection<Abonent>
    {        
        #region Fields

        private readonly DomainStore _store;

        #endregion
        #region Ctor
        
        public AbonentsSubStore(DomainStore store)
        {
            _store = store;
        }
        
        #endregion

        private IEnumerable<Abonent> Abonents(bool onlyFromEnabledDevices)
        {
            // True enumerates _store.Devices as it is; false asks for GetFullList() instead.
            var devices = onlyFromEnabledDevices ? _store.Devices : _store.Devices.GetFullList();
                                                               
            return devices.SelectMany(dev => dev.Abonents, (dev,abn) => abn);
        }

        #region IReadOnlyCollection

        /// <summary>
        /// Walks every device again on each call, because nothing is cached.
        /// </summary>
        public int Count => Abonents(false).Count();

        public IEnumerator<Abonent> GetEnumerator()
        {
            return Abonents(false).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        public Abonent GetById(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new Exception("Не задан идентификатор абонента");
            }

            // SingleOrDefault also throws if two abonents share this id.
            var abonent = Abonents(false).SingleOrDefault(x => x.Id == id);

            if (abonent == null)
            {
                throw new Exception("Не найден абонент с идентификатором " + id);
            }

            return abonent;
        }
    }
}
