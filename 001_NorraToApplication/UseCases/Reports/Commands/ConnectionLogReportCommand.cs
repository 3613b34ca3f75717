/*
 * MediatR request with no result that carries the output file path and the two item lists for a
 * connection log report.
 */
using MediatR;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NorraTo.Application.UseCases.Reports.Commands
{
    public class ConnectionLogReportCommand : IRequest
    {
        public string FilePath { get; set; }
        public List<IConnectionLogItem> ConnectionLogItems { get; set; }
        public List<IConnectionLogStatItem> ConnectionLogStatItems { get; set; }

        public override string ToString()
        {
            // Serializes the whole command, both lists included, so the text grows with the number
            // of items.
            var json_str = JsonConvert.SerializeObject(this);

            return $"ConnectionLogReportCommand: {json_str}";
        }
    }
}
