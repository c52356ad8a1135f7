/*
 * Adapts Excel's sheet collection to the reporting interface. The collection can be rebound
 * through Initialize, and Add and enumeration wrap each interop sheet in a new Worksheet.
 */
using System;
using R = Ixvatro.ReportInterface;
using X = Microsoft.Office.Interop.Excel;

namespace Ixvatro.Excel.ExcelReportInterface
{
    public class Worksheets : R.Worksheets
    {
        public Worksheets(X.Worksheets worksheets)
        {
            _worksheets = worksheets;
        }

        /// <summary>
        /// Any argument that is not an interop Worksheets collection leaves the field null, turning
        /// the members into no-ops; returns this for chaining.
        /// </summary>
        public sealed override R.Worksheets Initialize(object worksheets)
        {
            _worksheets = worksheets as X.Worksheets;
            return this;
        }

        public override object Add(R.Worksheet before, R.Worksheet after, Int32 count, R.SheetType type)
        {
            if (_worksheets == null)
                return null;

            // The new sheet is cast to an interop Worksheet, so a sheet of another kind gives a
            // wrapper holding null.
            Worksheet beforeSheet = before as Worksheet;
            Worksheet afterSheet = after as Worksheet;
            return new Worksheet(_worksheets.Add(beforeSheet != null ? beforeSheet.ExcelWorksheet : System.Type.Missing, afterSheet != null ? afterSheet.ExcelWorksheet : System.Type.Missing, count, EnumMapper.SheetTypeToXlSheetType(type)) as X.Worksheet);
        }

        /// <summary>
        /// With nothing wrapped, this yields an empty sequence, the same as SlicerItems.
        /// </summary>
        public override System.Collections.IEnumerator GetEnumerator()
        {
            if (_worksheets == null)
            {
                yield break;
            }

            foreach (X.Worksheet worksheet in _worksheets)
                yield return new Worksheet(worksheet);
        }

        private X.Worksheets _worksheets;
    }
}
