/*
 * Wraps an Excel pivot layout so its pivot table can be reached through the reporting interface,
 * returning null when no layout is held.
 */
using _Excel = Microsoft.Office.Interop.Excel;

namespace Ixvatro.Excel.ExcelReportInterface
{
    public class PivotLayout : Ixvatro.ReportInterface.PivotLayout
    {
        _Excel.PivotLayout _pivotLayout;

        public PivotLayout(_Excel.PivotLayout pivotLayout)
            : base()
        {
            _pivotLayout = pivotLayout;
        }

        public override Ixvatro.ReportInterface.PivotTable PivotTable
        {
            get
            {
                if (_pivotLayout == null)
                {
                    return null;
                }

                return new Ixvatro.Excel.ExcelReportInterface.PivotTable(_pivotLayout.PivotTable);
            }
        }
    }
}
