/*
 * Runs one connection through create, lock, unlock and disconnect, then reads back the connection
 * log the server wrote, filtered by date. It feeds one of the log's entries to the Excel report
 * command. The log is read with ConnectionLogReader over the share paths the store received at
 * login. The report file is opened with EPPlus so the test can check its first data row. Each
 * store change is awaited before the next command, so the log holds its four entries in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using NorraTo.Application.Store;
using NorraTo.Application.UseCases.Communications.Commands;
using NorraTo.Application.UseCases.Reports.Commands;
using NorraTo.Infrastructure.Logs;
using OfficeOpenXml;
using Xunit;
using State = NorraTo.Infrastructure.Logs.ConnectionLogItem.ConnectionState;

namespace NorraTo.Tests
{
    public class ConnectionLogJobsTests
    {
        // A report row as LogVM hands it over (ConnectionLogView / ConnectionLogStatView in 004).
        private record Row(DateTime LogDate, string LogState, string OperatorName, string AbonentIds, string AbonentNames,
            bool Blocked, string MasterAbonent, TimeSpan ActiveTime) : IConnectionLogStatItem;

        [Fact]
        public async Task J28_connection_log_the_server_wrote_is_read_by_dates_and_goes_into_the_excel_report()
        {
            using var standIn = new StandIn();
            var program = await standIn.LogIn();
            var mediator = program.GetRequiredService<IMediator>();
            var store = program.GetRequiredService<DomainStore>();
            // Taken before the first command, so every entry this test causes falls between this
            // time and the Now used as the filter's end.
            var from = DateTime.Today;

            var id = await mediator.Send(new Connect2AbonentsCommand { IdAbonent1 = "abn-1-1", IdAbonent2 = "abn-2-1" });
            await StandIn.Eventually(() => store.Abonents.GetById("abn-1-1").Communication?.Id == id);
            await mediator.Send(new LockConnectionCommand { CommunicationId = id });
            await StandIn.Eventually(() => store.Abonents.GetById("abn-1-1").Communication.IsBlocked);
            await mediator.Send(new UnlockConnectionCommand { CommunicationId = id });
            await StandIn.Eventually(() => !store.Abonents.GetById("abn-1-1").Communication.IsBlocked);
            await mediator.Send(new DisconnectCommand { CommunicationId = id });
            await StandIn.Eventually(() => !store.Abonents.GetById("abn-1-1").HasConnection);

            // As LogVM reads it: over the paths the store got from the server (server 2 names no second copy)
            var share = store.ServerConfig.Config.ShareParams;
            // The operation log path is absolute, the audio log folder exists, and server 2 has no
            // operation log path.
            Assert.True(Path.IsPathFullyQualified(share.Server1OperationLogPath) && Directory.Exists(share.Server1AudioLogPath) && share.Server2OperationLogPath == null);
            var items = new ConnectionLogReader(share).Read(new LogFilter { From = from, To = DateTime.Now });
            // One Created, then two Changed for the lock and the unlock, then Deleted, with
            // Blocked going false, true, false, false.
            Assert.Equal(new[] { State.Created, State.Changed, State.Changed, State.Deleted }, items.Select(x => x.State));
            Assert.Equal(new bool?[] { false, true, false, false }, items.Select(x => x.LogConnection.Blocked));
            Assert.All(items, x => Assert.True(x.OperatorName == "admin" && x.LogConnection.Id == id && x.LogDate >= from));

            // Entry 1 is the lock change, the only one with Blocked true, so the report's sixth
            // column shows the blocked value.
            var item = items[1];
            var c = item.LogConnection;
            // Ids and abonent titles are joined with "; ", and a null Blocked or MasterAbonent
            // falls back to false or an empty string.
            var row = new Row(item.LogDate, "Изменено", item.OperatorName, string.Join("; ", c.Abonents),
                string.Join("; ", store.Abonents.Where(x => c.Abonents.Contains(x.Id)).Select(x => x.Title)),
                c.Blocked ?? false, c.MasterAbonent ?? "", TimeSpan.Zero);
            // A fresh temp folder for each run; the finally block deletes it along with the report
            // file.
            var path = Path.Combine(Directory.CreateTempSubdirectory("norrato-report-").FullName, "Лог соединений.xlsx");
            try
            {
                await mediator.Send(new ConnectionLogReportCommand
                {
                    FilePath = path,
                    ConnectionLogItems = new List<IConnectionLogItem> { row },
                    ConnectionLogStatItems = new List<IConnectionLogStatItem> { row },
                });

                using var excel = new ExcelPackage(new FileInfo(path));
                var sheet = excel.Workbook.Worksheets["Соединения"];
                // Row 2 is the first data row under the header. Columns 1 to 6 hold the date as
                // yyyy-MM-dd HH:mm:ss text, then the state, operator, ids and titles, then the
                // blocked flag as text.
                Assert.Equal(new object[] { item.LogDate.ToString("yyyy-MM-dd HH:mm:ss"), "Изменено", "admin", "abn-1-1; abn-2-1", "Абонент 1-1; Абонент 2-1", "Да" },
                    Enumerable.Range(1, 6).Select(col => sheet.Cells[2, col].Value).ToArray());
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(path), true);
            }
        }
    }
}
