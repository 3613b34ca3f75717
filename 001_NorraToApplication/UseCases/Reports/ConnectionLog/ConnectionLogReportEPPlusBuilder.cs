/*
 * Builds an in-memory Excel workbook with EPPlus from a connection log report request and returns
 * it as bytes. Build adds a connection sheet and then a statistics sheet, each with a bold header
 * in row 1, one data row per list item from row 2, and columns auto-fitted to their contents. Both
 * sheets share the same seven-column layout, except that the first column holds the log time on
 * one and the active time on the other.
 */
using NorraTo.Application.UseCases.Reports.Commands;
using OfficeOpenXml;
using System.Collections.Generic;

namespace NorraTo.Application.UseCases.Reports.ConnectionLog
{
    internal class ConnectionLogReportEPPlusBuilder
    {
        public byte[] Build(ConnectionLogReportCommand report_cmd)
        {
            // The using declaration disposes the package when Build returns, after the bytes have
            // been taken.
            using var workbook = new ExcelPackage();

            // Sheet order follows call order, so the connection sheet comes first in the file.
            CreateConnectionLogSheet(workbook, report_cmd.ConnectionLogItems);
            CreateConnectionLogStatSheet(workbook, report_cmd.ConnectionLogStatItems);

            return workbook.GetAsByteArray();      
        }

        private void CreateConnectionLogSheet(ExcelPackage workbook, List<IConnectionLogItem> connections_log)
        {
            var mainSheet = workbook.Workbook.Worksheets.Add("Соединения");

            // EPPlus cells are 1-based, so row 1 column 1 is A1.
            mainSheet.Cells[1, 1].Style.Font.Bold = true;
            mainSheet.Cells[1, 1].Value = "Время";

            mainSheet.Cells[1, 2].Style.Font.Bold = true;
            mainSheet.Cells[1, 2].Value = "Состояние";

            mainSheet.Cells[1, 3].Style.Font.Bold = true;
            mainSheet.Cells[1, 3].Value = "Оператор";

            mainSheet.Cells[1, 4].Style.Font.Bold = true;
            mainSheet.Cells[1, 4].Value = "Ид. абонентов";

            mainSheet.Cells[1, 5].Style.Font.Bold = true;
            mainSheet.Cells[1, 5].Value = "Названия абонентов";

            mainSheet.Cells[1, 6].Style.Font.Bold = true;
            mainSheet.Cells[1, 6].Value = "Блокировка";

            mainSheet.Cells[1, 7].Style.Font.Bold = true;
            mainSheet.Cells[1, 7].Value = "Мастер абонент";


            // An empty list leaves a header-only sheet; a null list throws at Count.
            for (int c_row = 0; c_row < connections_log.Count; c_row++)
            {
                var conn_log = connections_log[c_row];

                // Row 1 holds the headers, so item 0 lands in row 2 and item 4 in row 6.
                var sheet_row = c_row + 2;

                // The time is written as a string, so Excel holds text rather than a date value.
                mainSheet.Cells[sheet_row, 1].Value = conn_log.LogDate.ToString("yyyy-MM-dd HH:mm:ss");
                mainSheet.Cells[sheet_row, 2].Value = conn_log.LogState;
                // Only the data cells of the state column are right-aligned; the header keeps the
                // default alignment.
                mainSheet.Cells[sheet_row, 2].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Right;
                mainSheet.Cells[sheet_row, 3].Value = conn_log.OperatorName;
                mainSheet.Cells[sheet_row, 4].Value = conn_log.AbonentIds;
                mainSheet.Cells[sheet_row, 5].Value = conn_log.AbonentNames;
                // Blocked is shown as Да or Нет.
                mainSheet.Cells[sheet_row, 6].Value = conn_log.Blocked ? "Да" : "Нет";
                mainSheet.Cells[sheet_row, 7].Value = conn_log.MasterAbonent;
            }

            // Fitting runs after all rows are filled so the widths reflect the data.
            ColumnsAutoFit(mainSheet, 7);
        }

        private void CreateConnectionLogStatSheet(ExcelPackage workbook, List<IConnectionLogStatItem> connections_stat_log)
        {
            var mainSheet = workbook.Workbook.Worksheets.Add("Статистика");

            mainSheet.Cells[1, 1].Style.Font.Bold = true;
            mainSheet.Cells[1, 1].Value = "Активное Время";

            mainSheet.Cells[1, 2].Style.Font.Bold = true;
            mainSheet.Cells[1, 2].Value = "Состояние";

            mainSheet.Cells[1, 3].Style.Font.Bold = true;
            mainSheet.Cells[1, 3].Value = "Оператор";

            mainSheet.Cells[1, 4].Style.Font.Bold = true;
            mainSheet.Cells[1, 4].Value = "Ид. абонентов";

            mainSheet.Cells[1, 5].Style.Font.Bold = true;
            mainSheet.Cells[1, 5].Value = "Названия абонентов";

            mainSheet.Cells[1, 6].Style.Font.Bold = true;
            mainSheet.Cells[1, 6].Value = "Блокировка";

            mainSheet.Cells[1, 7].Style.Font.Bold = true;
            mainSheet.Cells[1, 7].Value = "Мастер абонент";


            for (int c_row = 0; c_row < connections_stat_log.Count; c_row++)
            {
                var conn_log = connections_stat_log[c_row];

                var sheet_row = c_row + 2;

                // Days print with at least two digits, then hours, minutes and seconds; for
                // example 1 day 2 h 3 min 4 s gives "01 02:03:04", and hours stay below 24 because
                // whole days are split off.
                mainSheet.Cells[sheet_row, 1].Value = conn_log.ActiveTime.ToString(@"dd\ hh\:mm\:ss");
                mainSheet.Cells[sheet_row, 2].Value = conn_log.LogState;
                mainSheet.Cells[sheet_row, 3].Value = conn_log.OperatorName;
                mainSheet.Cells[sheet_row, 4].Value = conn_log.AbonentIds;
                mainSheet.Cells[sheet_row, 5].Value = conn_log.AbonentNames;
                mainSheet.Cells[sheet_row, 6].Value = conn_log.Blocked ? "Да" : "Нет";
                mainSheet.Cells[sheet_row, 7].Value = conn_log.MasterAbonent;
            }

            ColumnsAutoFit(mainSheet, 7);
        }

        /// <summary>
        /// Fits columns 1 through columnsCount inclusive; a count of 0 fits nothing.
        /// </summary>
        private void ColumnsAutoFit(ExcelWorksheet worksheet, int columnsCount)
        {
            //Для каждого столбца
            for (var columnIndex = 1; columnIndex <= columnsCount; columnIndex++)
            {
                //Автоматически подбираем размер
                worksheet.Column(columnIndex).AutoFit();
            }
        }
    }
}
