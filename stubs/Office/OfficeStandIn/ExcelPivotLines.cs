/*
 * Stand-in for Excel interop: the lines of an in-memory pivot axis, one per body row (row axis) or
 * body column (column axis) of the table.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// The lines of a pivot axis, by 1-based position.
    /// </summary>
    public class ExcelPivotLines : PivotLines
    {
        private readonly ExcelPivotTable _table;
        private readonly bool _rows;

        public ExcelPivotLines(ExcelPivotTable table, bool rows)
        {
            _table = table;
            _rows = rows;
        }

        public int Count
        {
            get { return _table.LineCount(_rows); }
        }

        public PivotLine this[int Index]
        {
            get
            {
                if (Index < 1 || Index > Count) throw Arguments.BadIndex(Index);
                return new ExcelPivotLine(_table, _rows, Index);
            }
        }

        public IEnumerator GetEnumerator()
        {
            List<PivotLine> lines = new List<PivotLine>();
            for (int i = 1; i <= Count; i++) lines.Add(this[i]);
            return lines.GetEnumerator();
        }
    }
}
