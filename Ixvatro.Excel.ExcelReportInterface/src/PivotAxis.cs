/*
 * Wraps a pivot axis to give report code its pivot lines as a PivotLines adapter. The axis is
 * fixed at construction: Initialize always throws, and PivotLines returns null when no axis was
 * given.
 */
namespace Ixvatro.Excel.ExcelReportInterface
{
    using Excel = Microsoft.Office.Interop.Excel;

    public class PivotAxis : Ixvatro.ReportInterface.PivotAxis
    {
        private readonly Excel.PivotAxis _pivotAxis;

        public PivotAxis(Excel.PivotAxis pivotAxis)
        {
            _pivotAxis = pivotAxis;
        }

        public override ReportInterface.PivotAxis Initialize(object pivotAxis)
        {
            throw new System.NotSupportedException();
        }

        public override ReportInterface.PivotLines PivotLines
        {
            get
            {
                if (_pivotAxis == null) return null;
                return new PivotLines(_pivotAxis.PivotLines);
            }
        }
    }
}
