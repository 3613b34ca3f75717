/*
 * Wraps one logged connection record. The constructor keeps only the connection value from a JSON
 * log item. The caller sets the date, state and operator name afterwards.
 */
using NorraTo.Infrastructure.SynapseServiceClient.Models;
using System;

namespace NorraTo.Infrastructure.Logs
{
    public class ConnectionLogItem
    {
        public enum ConnectionState
        {
            Undefined = 0,
            Retrospective = 1,
            Created = 2,
            Changed = 3,
            Deleted = 4,
            /// <summary>
            /// The aliases share numbers with earlier members, so None equals Undefined, ConnectTry
            /// equals Retrospective, and Removed and Disconnect both equal Deleted. A switch cannot
            /// list two names that share a value.
            /// </summary>
            None = Undefined,
            ConnectTry = Retrospective,
            Removed = Deleted,
            Disconnect = Deleted
        };

        /// <summary>
        /// Reads connection.ItemValue, so a null argument throws NullReferenceException. LogDate,
        /// State and OperatorName keep their defaults until they are assigned.
        /// </summary>
        public ConnectionLogItem(JsonLogItem<NorraTo.Infrastructure.SynapseServiceClient.Models.Connection> connection)
        {
            LogConnection = connection.ItemValue;
        }
        public DateTime LogDate { get; set; }
        public ConnectionState State { get; set; }
        public string OperatorName { get; set; }
        public Connection LogConnection { get; private set; }
    }
}
