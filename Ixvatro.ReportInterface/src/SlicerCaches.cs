/*
 * Workbook-level collection of slicer caches, read by position or by name and counted. Add builds
 * a cache from a field of a source pivot table, and Parent leads back to the owning workbook.
 */
using System.Collections;

namespace Ixvatro.ReportInterface
{
    public abstract class SlicerCaches : IEnumerable
    {
        public abstract SlicerCache this[int index]
        {
            get;
        }

        public abstract SlicerCache this[string index]
        {
            get;
        }

        public abstract int Count
        {
            get;
        }

        public abstract SlicerCache Add(PivotTable source, string sourceField, string name);
        public abstract Workbook Parent
        {
            get;
        }

        public abstract IEnumerator GetEnumerator();
    }
}
