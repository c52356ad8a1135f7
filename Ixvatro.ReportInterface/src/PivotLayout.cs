/*
 * Links a pivot layout to the pivot table it belongs to.
 */
namespace Ixvatro.ReportInterface
{
    public abstract class PivotLayout
    {
        public abstract PivotTable PivotTable
        {
            get;
        }
    }
}
