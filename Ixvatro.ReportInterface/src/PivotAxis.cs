/*
 * Wraps one pivot axis, bound through Initialize, and exposes only its pivot lines.
 */
namespace Ixvatro.ReportInterface
{
    public abstract class PivotAxis
    {
        public abstract PivotAxis Initialize(object pivotAxis);

        public abstract PivotLines PivotLines
        {
            get;
        }
    }
}
