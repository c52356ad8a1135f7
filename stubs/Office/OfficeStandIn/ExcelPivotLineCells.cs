/*
 * Stand-in for Excel interop: the cells of an in-memory pivot line; the plain layout has one label
 * cell per line.
 */
using System.Collections;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// The cells of a pivot line, by 1-based position.
    /// </summary>
    public class ExcelPivotLineCells : PivotLineCells
    {
        private readonly ExcelPivotCell[] _cells;

        public ExcelPivotLineCells(params ExcelPivotCell[] cells)
        {
            _cells = cells;
        }

        public int Count
        {
            get { return _cells.Length; }
        }

        public PivotCell this[int Index]
        {
            get
            {
                if (Index < 1 || Index > _cells.Length) throw Arguments.BadIndex(Index);
                return _cells[Index - 1];
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _cells.GetEnumerator();
        }
    }
}
