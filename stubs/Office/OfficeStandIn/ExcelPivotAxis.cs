/*
 * Stand-in for Excel interop: the row or column axis of an in-memory pivot table.
 */
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// A pivot axis and its lines.
    /// </summary>
    public class ExcelPivotAxis : PivotAxis
    {
        private readonly ExcelPivotTable _table;
        private readonly bool _rows;

        public ExcelPivotAxis(ExcelPivotTable table, bool rows)
        {
            _table = table;
            _rows = rows;
        }

        public PivotLines PivotLines
        {
            get { return new ExcelPivotLines(_table, _rows); }
        }
    }
}
