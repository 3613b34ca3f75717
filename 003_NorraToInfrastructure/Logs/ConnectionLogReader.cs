/*
 * Builds a connection history from the operation logs of up to two servers. Read loads both log
 * directories in parallel through OperationLogReader, merges them and sorts by date. It keeps only
 * the four connection operations and turns each into a ConnectionLogItem with a state taken from
 * the operation name. Each description is read as a Connection, either inside a type/value
 * envelope or as a bare object. A description that cannot be read still yields an entry built from
 * an empty wrapper.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorraTo.Infrastructure.SynapseServiceClient.Models;
using Microsoft.Rest.Serialization;
using Newtonsoft.Json;

using NorraTo.Domain.Models;
using LogShareParams = NorraTo.Domain.Models.LogShareParams;

namespace NorraTo.Infrastructure.Logs
{
    public class ConnectionLogReader
    {
        private readonly LogShareParams _logShareParams;
        /// <summary>
        /// One reader serves both servers; its only state is the batch size FileReadCountAsync.
        /// </summary>
        private OperationLogReader _logReader = new OperationLogReader();

        private const string CurrentConnection = "CurrentConnection";
        private const string CreateConnection = "CreateConnection";
        private const string BlockConnection = "BlockConnection";
        private const string DeleteConnection = "DeleteConnection";

        /// <summary>
        /// Operation names are matched exactly and case-sensitively.
        /// </summary>
        private System.Collections.Generic.List<string> _connectOperations = new List<string>();

        public ConnectionLogReader(LogShareParams share_params)
        {
            _logShareParams = share_params;
            _connectOperations.AddRange(new string[] { CurrentConnection, CreateConnection, BlockConnection, DeleteConnection });
        }

        /// <summary>
        /// Чтение лога подключений
        /// </summary>
        /// <param name="filter">Настройки фильтра</param>
        public List<ConnectionLogItem> Read(LogFilter filter)
        {
            var list = new List<ConnectionLogItem>();

            // чтение логов по операциям
            var op_log = new List<OperationLogReader.LogItem>();
            var task_list = new List<Task<List<OperationLogReader.LogItem>>>();
            // A null or empty path is skipped; with neither path set, Read returns an empty list.
            if (!string.IsNullOrEmpty(_logShareParams.Server1OperationLogPath))
            {
                task_list.Add(_logReader.ReadAsync(_logShareParams.Server1OperationLogPath, filter));
            }
            if (!string.IsNullOrEmpty(_logShareParams.Server2OperationLogPath))
            {
                task_list.Add(_logReader.ReadAsync(_logShareParams.Server2OperationLogPath, filter));
            }

            // Blocks the caller until both servers are read; a failed read surfaces here as
            // AggregateException.
            Task.WaitAll(task_list.ToArray());
            foreach (var t in task_list)
            {
                op_log.AddRange(t.Result);
            }

            // List.Sort is not stable, so entries with equal timestamps from both servers can come
            // out in either order.
            op_log.Sort((OperationLogReader.LogItem a, OperationLogReader.LogItem b) => a.Date.CompareTo(b.Date));

            foreach (var log_item in op_log)
            {
                if (_connectOperations.Contains(log_item.OperationName))
                {
                    JsonLogItem<Connection> connection = null;
                    try
                    {
                        var json_setting = new JsonSerializerSettings();
                        // The envelope is tried first; JSON with neither "type" nor "value" leaves
                        // IsEmpty true, and the same text is then read as a bare Connection. A
                        // null or malformed description throws and lands in the catch.
                        connection = SafeJsonConvert.DeserializeObject<JsonLogItem<Connection>>(log_item.Description, json_setting);
                        if (connection.IsEmpty)
                        {
                            connection = new JsonLogItem<Connection>();
                            connection.ItemValue = SafeJsonConvert.DeserializeObject<Connection>(log_item.Description, json_setting);
                        }
                    }
                    catch
                    {
                        // отброшенные подключения не используются
                        connection = new JsonLogItem<Connection>();
                    }

                    var log_item_connection = new ConnectionLogItem(connection);
                    log_item_connection.LogDate = log_item.Date;
                    // CurrentConnection maps to Retrospective and BlockConnection to Changed; the
                    // other two map by name.
                    if (log_item.OperationName == CurrentConnection)
                    {
                        log_item_connection.State = ConnectionLogItem.ConnectionState.Retrospective;
                    }
                    else if (log_item.OperationName == CreateConnection)
                    {
                        log_item_connection.State = ConnectionLogItem.ConnectionState.Created;
                    }
                    else if (log_item.OperationName == BlockConnection)
                    {
                        log_item_connection.State = ConnectionLogItem.ConnectionState.Changed;
                    }
                    else if (log_item.OperationName == DeleteConnection)
                    {
                        log_item_connection.State = ConnectionLogItem.ConnectionState.Deleted;
                    }
                    log_item_connection.OperatorName = log_item.UserName;
                    list.Add(log_item_connection);
                }
            }
            return list;
        }
    }
}
