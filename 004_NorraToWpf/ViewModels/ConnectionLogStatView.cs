/*
 * Adds statistics to a connection log row: how long the connection was active, when it was created
 * and when it was removed, using an optional previous log entry. When a previous entry is given,
 * it supplies the start time and the current entry supplies the end point. Without one, the span
 * runs from the current entry's creation up to now. Dates are stored as strings and parsed on
 * every read, and a failed parse gives a zero span or a null date.
 */
using NorraTo.Application.Store;
using NorraTo.Application.UseCases.Reports.Commands;
using NorraTo.Infrastructure.Logs;
using System;

namespace NorraTo.Wpf.ViewModels
{
    public class ConnectionLogStatView : ConnectionLogView, IConnectionLogStatItem
    {
        public ConnectionLogStatView(DomainStore store, ConnectionLogItem cur_log_item, ConnectionLogItem prev_log_item) : base(store, cur_log_item)
        {
            PrevLogItem = prev_log_item;
        }

        public ConnectionLogItem PrevLogItem { get; set; }

        public TimeSpan ActiveTime
        {
            get
            {
                if((ConnectionItem != null) && (PrevLogItem == null))
                {
                    if (!DateTime.TryParse(ConnectionItem.LogConnection.DateCreated, out DateTime date_time)) return new TimeSpan();
                    return DateTime.Now - date_time;
                }

                if((ConnectionItem != null) && (PrevLogItem != null))
                {
                    if (!DateTime.TryParse(PrevLogItem.LogConnection.DateCreated, out DateTime date_time)) return new TimeSpan();
                    return ConnectionItem.LogDate - date_time;
                }

                return new TimeSpan();
            }
        }

        public string ActiveTimeFormatted
        {
            get
            {
                TimeSpan timeSpan = ActiveTime;
                // TotalHours is truncated to int, so spans longer than a day keep counting hours:
                // 1 day 2 h 5 min 3 s formats as 26:05:03.
                return String.Format("{0:00}:{1:00}:{2:00}", (int)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);
            }
        }

        public DateTime? CreatedDate
        {
            get
            {
                DateTime date_time = DateTime.Now;

                // The previous entry's creation time takes priority over the current one's, which
                // matches the start point ActiveTime uses when a previous entry exists.
                if(PrevLogItem != null)
                {
                    if (!DateTime.TryParse(PrevLogItem.LogConnection.DateCreated, out date_time)) return null;
                    return date_time;
                }

                if(ConnectionItem != null)
                {
                    if (!DateTime.TryParse(ConnectionItem.LogConnection.DateCreated, out date_time)) return null;
                    return date_time;
                }

                return null;
            }
        }

        public DateTime? RemoveDate
        {
            get
            {
                // Returns the current entry's LogDate only for the Removed state, otherwise null.
                if (ConnectionItem.State == ConnectionLogItem.ConnectionState.Removed) return LogDate;
                return null;
            }
        }

        public override string LogState
        {
            get
            {
                switch (State)
                {
                    // None and Created both get the active label here instead of the base created
                    // label, and every other state falls back to the base text.
                    case ConnectionLogItem.ConnectionState.None:
                    case ConnectionLogItem.ConnectionState.Created:
                        return "Активно";
                    default: return base.LogState;
                }
            }
        }
    }
}
