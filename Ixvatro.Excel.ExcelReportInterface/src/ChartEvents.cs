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
        /// double-click reaches OnBeforeDoubleClick: an interop chart's double-click is routed
        /// once, to its first wrapper, and a later wrapper takes it from the first one's event.
        /// Returns this for chaining.
        /// </summary>
        public override ReportInterface.Chart Initialize(object chart)
        {
            _chart = chart as Excel.Chart;
            Chart first;

            if (_chart != null && _charts.TryGetValue(_chart, out first))
            {
                first.BeforeDoubleClick += ChartBeforeDoubleClick;
            }
            else if (_chart != null)
            {
                _charts.Add(_chart, this);
                _chart.BeforeDoubleClick += ChartBeforeDoubleClick;
            }

            return this;
        }

        /// <summary>
        /// The chart's first wrapper holds the handlers, each once however many wrappers add it.
        /// </summary>
        public override void AddBeforeDoubleClickEventHandler(ChartBeforeDoubleClickEventHandler handler)
        {
            if (_chart == null)
                return;

            Chart first = _charts[_chart];
            if (first._doubleClickHandler == null)
                _chart.BeforeDoubleClick += first.ChartBeforeDoubleClickHandler;
            first._doubleClickHandler -= handler;
            first._doubleClickHandler += handler;
        }
    }
}
