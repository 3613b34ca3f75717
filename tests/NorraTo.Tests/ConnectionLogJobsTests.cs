using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using NorraTo.Application.Store;
using NorraTo.Application.UseCases.Reports.Commands;
using NorraTo.Domain.Models;
using NorraTo.Infrastructure.Logs;
using OfficeOpenXml;
using Xunit;

namespace NorraTo.Tests
{
    public class ConnectionLogJobsTests
    {
        // A report row as LogVM hands it over (ConnectionLogView / ConnectionLogStatView in 004).
        private record Row(DateTime LogDate, string LogState, string OperatorName, string AbonentIds, string AbonentNames,
            bool Blocked, string MasterAbonent, TimeSpan ActiveTime) : IConnectionLogStatItem;

        [Fact]
        public async Task J28_connection_log_read_by_dates_goes_into_the_excel_report()
        {
            using var standIn = new StandIn();
            var program = await standIn.LogIn();
            var store = program.GetRequiredService<DomainStore>();
            var dir = Directory.CreateTempSubdirectory("norrato-oplog-").FullName;
            try
            {
                var connection = "{\"type\":\"Connection\",\"value\":{\"Id\":\"c-1\",\"Abonents\":[\"abn-1-1\",\"abn-2-1\"],\"Blocked\":true}}";
                File.WriteAllText(Path.Combine(dir, "operation_log-2026-12-01.log"),
                    $"2026-12-01 10:00:00 @ oper @ CreateConnection @ {connection}\n2026-12-01 10:00:05 @ oper @ Login\n");
                File.WriteAllText(Path.Combine(dir, "operation_log-2026-11-30.log"), $"2026-11-30 09:00:00 @ admin @ DeleteConnection @ {connection}\n");

                var item = Assert.Single(new ConnectionLogReader(new LogShareParams { Server1OperationLogPath = dir })
                    .Read(new LogFilter { From = new DateTime(2026, 12, 1), To = new DateTime(2026, 12, 1, 23, 59, 59) }));
                Assert.Equal(ConnectionLogItem.ConnectionState.Created, item.State);

                var c = item.LogConnection;
                var row = new Row(item.LogDate, "Создано", item.OperatorName, string.Join("; ", c.Abonents),
                    string.Join("; ", store.Abonents.Where(x => c.Abonents.Contains(x.Id)).Select(x => x.Title)),
                    c.Blocked ?? false, c.MasterAbonent ?? "", TimeSpan.Zero);
                var path = Path.Combine(dir, "Лог соединений.xlsx");
                await program.GetRequiredService<IMediator>().Send(new ConnectionLogReportCommand
                {
                    FilePath = path,
                    ConnectionLogItems = new List<IConnectionLogItem> { row },
                    ConnectionLogStatItems = new List<IConnectionLogStatItem> { row },
                });

                using var excel = new ExcelPackage(new FileInfo(path));
                var sheet = excel.Workbook.Worksheets["Соединения"];
                Assert.Equal(new object[] { "2026-12-01 10:00:00", "Создано", "oper", "abn-1-1; abn-2-1", "Абонент 1-1; Абонент 2-1", "Да" },
                    Enumerable.Range(1, 6).Select(col => sheet.Cells[2, col].Value).ToArray());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
