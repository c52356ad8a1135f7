/*
 * Stand-in for Excel interop: a line of an in-memory pivot axis and its label cell.
 */
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// A pivot line at a 1-based position on its axis.
    /// </summary>
    public class ExcelPivotLine : PivotLine
    {
        private readonly ExcelPivotTable _table;
        private readonly bool _rows;

        public ExcelPivotLine(ExcelPivotTable table, bool rows, int position)
        {
            _table = table;
            _rows = rows;
            Position = position;
        }

        public int Position { get; private set; }

        public PivotLineCells PivotLineCells
        {
            get { return new ExcelPivotLineCells(_table.LineCell(_rows, Position)); }
        }
    }
}
