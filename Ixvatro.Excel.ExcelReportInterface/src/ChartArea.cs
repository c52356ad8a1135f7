/*
 * Exposes the position of a chart area through the host-neutral ChartArea type. The wrapped area
 * is fixed at construction. Reads throw when it is missing, and writes are then ignored.
 */
namespace Ixvatro.Excel.ExcelReportInterface
{
    public class ChartArea : Ixvatro.ReportInterface.ChartArea
    {
        private readonly Microsoft.Office.Interop.Excel.ChartArea _chartArea;

        public ChartArea(Microsoft.Office.Interop.Excel.ChartArea chartArea)
        {
            _chartArea = chartArea;
        }

        /// <summary>
        /// Always throws NotSupportedException, so the wrapped chart area can only be set by the
        /// constructor.
        /// </summary>
        public override ReportInterface.ChartArea Initialize(object chartArea)
        {
            throw new System.NotSupportedException();
        }

        public override double Left
        {
            get
            {
                // Throws ArgumentException naming ChartArea instead of returning a sentinel value.
                if (_chartArea == null) throw new System.ArgumentException("ChartArea");

                return _chartArea.Left;
            }
            set
            {
                if (_chartArea != null)
                {
                    _chartArea.Left = value;
                }
            }
        }

        public override double Top
        {
            get
            {
                if (_chartArea == null) throw new System.ArgumentException("ChartArea");

                return _chartArea.Top;
            }
            set
            {
                if (_chartArea != null)
                {
                    _chartArea.Top = value;
                }
            }
        }
    }
}
