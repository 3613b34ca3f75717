/*
 * Wraps one connection log entry for display, turning its state, blocked flag, operator and
 * abonent data into values ready to bind. Most getters guard against a missing entry or missing
 * connection data and return an empty string, false or the default state instead. Abonent names
 * are resolved by looking up the entry's abonent ids in the shared domain store.
 */
using NorraTo.Application.Store;
using NorraTo.Application.UseCases.Reports.Commands;
using NorraTo.Domain.Models;
using NorraTo.Infrastructure.Logs;
using System;
using System.Linq;

namespace NorraTo.Wpf.ViewModels
{
    public class ConnectionLogView : IConnectionLogItem
    {
        private readonly DomainStore _store;

        /// <summary>
        /// Protected so ConnectionLogStatView can read the raw entry, and set only by the
        /// constructor.
        /// </summary>
        protected ConnectionLogItem ConnectionItem { get; private set; }

        public ConnectionLogView(DomainStore store, ConnectionLogItem log_item)
        {
            _store = store;
            ConnectionItem = log_item;
        }

        public DateTime LogDate
        {
            get
            {
                return ConnectionItem.LogDate;
            }
        }

        public virtual string LogState
        {
            get
            {
                // This reads State, so a missing entry becomes the default enum value and gets
                // whatever label that value maps to.
                switch (State)
                {
                    case ConnectionLogItem.ConnectionState.None:
                    case ConnectionLogItem.ConnectionState.Created:
                        return "Создано";
                    case ConnectionLogItem.ConnectionState.Changed:
                        return "Изменено";
                    case ConnectionLogItem.ConnectionState.Removed:
                        return "Удалено";
                    default: return String.Empty;
                }
            }
        }

        public ConnectionLogItem.ConnectionState State
        {
            get
            {
                if (ConnectionItem == null) return default(ConnectionLogItem.ConnectionState);
                return ConnectionItem.State;
            }
        }

        public bool Blocked
        {
            get
            {
                // A null entry, null connection data or an unset Blocked value all count as not
                // blocked.
                if ((ConnectionItem != null) && (ConnectionItem.LogConnection != null) && (ConnectionItem.LogConnection.Blocked.HasValue))
                {
                    return ConnectionItem.LogConnection.Blocked.Value;
                }
                return false;
            }
        }

        public string OperatorName
        {
            get
            {
                if ((ConnectionItem == null) || (ConnectionItem.OperatorName == null)) return "";

                return ConnectionItem.OperatorName;
            }
        }

        public string AbonentIds
        {
            get
            {
                if ((ConnectionItem == null) || (ConnectionItem.LogConnection == null) || (ConnectionItem.LogConnection.Abonents == null)) return "";
                return String.Join("; ", ConnectionItem.LogConnection.Abonents.ToArray());
            }
        }

        public string AbonentNames
        {
            get
            {
                if ((ConnectionItem == null) || (ConnectionItem.LogConnection == null) || (ConnectionItem.LogConnection.Abonents == null)) return "";

                // The result keeps store order and drops ids that have no matching abonent in the
                // store: ids 3, 1 and 9, with the store holding 1 then 3 and no 9, give the titles
                // of 1 then 3.
                var abonents = _store.Abonents.Where(x => ConnectionItem.LogConnection.Abonents.Contains(x.Id));

                return String.Join("; ", abonents.Select(x => x.Title).ToArray());
            }
        }

        public string MasterAbonent
        {
            get
            {
                if ((ConnectionItem == null) || (ConnectionItem.LogConnection == null) || (ConnectionItem.LogConnection.MasterAbonent == null)) return "";
                return ConnectionItem.LogConnection.MasterAbonent;
            }
        }
    }
}
