/*
 * Positions a chart's area through settable Left and Top coordinates after binding through
 * Initialize.
 */
namespace Ixvatro.ReportInterface
{
    public abstract class ChartArea
    {
        public abstract ChartArea Initialize(object chartArea);
        public abstract double Left { get; set; }
        public abstract double Top { get; set; }
    }
}
