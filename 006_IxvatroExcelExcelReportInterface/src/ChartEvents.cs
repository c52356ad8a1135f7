/*
 * The other half of the Chart adapter: binding to the interop chart, with its double-click event
 * routed to the report-level event, and the subscription of a double-click handler.
 */
using Ixvatro.ReportInterface;

namespace Ixvatro.Excel.ExcelReportInterface
{
    using Excel = Microsoft.Office.Interop.Excel;

    public partial class Chart
    {
        /// <summary>
        /// An argument that is not an interop chart leaves the field null. Otherwise the chart's
        /// double-click reaches OnBeforeDoubleClick. Returns this for chaining.
        /// </summary>
        public override ReportInterface.Chart Initialize(object chart)
        {
            _chart = chart as Excel.Chart;

            if (_chart != null)
            {
                _chart.BeforeDoubleClick += ChartBeforeDoubleClick;
            }

            return this;
        }

        public override void AddBeforeDoubleClickEventHandler(ChartBeforeDoubleClickEventHandler handler)
        {
            if (_chart == null)
                return;

            if (_doubleClickHandler == null)
                _chart.BeforeDoubleClick += ChartBeforeDoubleClickHandler;
            _doubleClickHandler += handler;
        }
    }
}
