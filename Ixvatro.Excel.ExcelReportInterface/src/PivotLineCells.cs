/*
 * Exposes the cells along one pivot line as a countable, enumerable collection of PivotCell
 * wrappers, each created as the enumeration reaches it.
 */
using System.Collections;
using System.Collections.Generic;
using Ixvatro.ReportInterface;

namespace Ixvatro.Excel.ExcelReportInterface
{
    public class PivotLineCells : Ixvatro.ReportInterface.PivotLineCells
    {
        private readonly Microsoft.Office.Interop.Excel.PivotLineCells _pivotLineCells;

        public PivotLineCells(Microsoft.Office.Interop.Excel.PivotLineCells pivotLineCells)
        {
            _pivotLineCells = pivotLineCells;
        }

        public override Ixvatro.ReportInterface.PivotLineCells Initialize(object pivotLineCells)
        {
            throw new System.NotSupportedException();
        }

        public override int Count
        {
            get 
            {
                // A count of -1 means no underlying collection is wrapped, which keeps it distinct
                // from an empty line whose count is 0.
                if (_pivotLineCells == null) return -1;

                return _pivotLineCells.Count; 
            }
        }

        public override Ixvatro.ReportInterface.PivotCell this[int index]
        {
            get { return _pivotLineCells == null ? null : new PivotCell(_pivotLineCells[index]); }
        }

        public override IEnumerator GetEnumerator()
        {
            if(_pivotLineCells == null)
            {
                yield break;
            }

            foreach (Microsoft.Office.Interop.Excel.PivotCell excelPivotCell in _pivotLineCells)
            {
                yield return new PivotCell(excelPivotCell);
            }
        }
    }
}
