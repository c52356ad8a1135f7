/*
 * Wraps a chart object bound through Initialize and gives access to the chart it contains.
 */
namespace Ixvatro.ReportInterface
{
    public abstract class ChartObject
    {
        public abstract ChartObject Initialize(object chartObject);
        public abstract Chart Chart
        {
            get;
        }
    }
}
