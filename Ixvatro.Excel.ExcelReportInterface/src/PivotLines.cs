/*
 * Wraps an interop pivot line collection, exposing its count and its lines by position. Late
 * initialization is unsupported.
 */
using System;

namespace Ixvatro.Excel.ExcelReportInterface
{
    public class PivotLines : Ixvatro.ReportInterface.PivotLines
    {
        private readonly Microsoft.Office.Interop.Excel.PivotLines _pivotLines;

        public PivotLines(Microsoft.Office.Interop.Excel.PivotLines pivotLines)
        {
            _pivotLines = pivotLines;
        }

        /// <summary>
        ///     Returns the number of <see cref="Microsoft.Office.Interop.Excel.PivotLine" /> in the collection.
        /// </summary>
        public override int Count
        {
            // There is no null guard, so a missing collection throws here.
            get { return _pivotLines.Count; }
        }

        public override Ixvatro.ReportInterface.PivotLine this[int index]
        {
            get { return new PivotLine(_pivotLines[index]); }
        }

        public override Ixvatro.ReportInterface.PivotLines Initialize(object pivotLines)
        {
            throw new NotSupportedException();
        }
    }
}
