/*
 * Holds a matrix's column, row and total item counts, copied at construction from a
 * GeometryBaseVM, a ControlBoard or plain integers. The setters are protected, so only derived
 * types can change the counts afterwards.
 */
using NorraTo.Domain.Models;
using NorraTo.Wpf.ViewModels.ConfigMatrix;

namespace NorraTo.Wpf.ViewModels
{
    public class MonitoringGeometryVM
    {
        /// <summary>
        /// Leaves all three counts at zero for derived types to fill.
        /// </summary>
        protected MonitoringGeometryVM()
        {
        }

        public MonitoringGeometryVM(GeometryBaseVM vm)
        {
            CountColumn = vm.CountColumn;
            CountRow = vm.CountRow;
            CountItem = vm.CountItem;
        }

        public MonitoringGeometryVM(ControlBoard controlBoard)
        {
            CountColumn = controlBoard.ColumnsCount;
            CountRow = controlBoard.RowsCount;
            CountItem = controlBoard.TotalElementsCount;
        }

        public MonitoringGeometryVM(int countColumn, int countRow, int countItem)
        {
            CountColumn = countColumn;
            CountRow = countRow;
            CountItem = countItem;
        }

        public int CountColumn { get; protected set; }

        public int CountRow { get; protected set; }

        public int CountItem { get; protected set; }
    }
}
