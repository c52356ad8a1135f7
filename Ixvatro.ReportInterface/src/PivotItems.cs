/*
 * Abstract, countable and enumerable list of pivot items. It is bound to an untyped host
 * collection through Initialize and read by integer index.
 */
using System.Collections;

namespace Ixvatro.ReportInterface
{
    public abstract class PivotItems : IEnumerable
    {
        public abstract PivotItems Initialize(object pivotItems);

        public abstract int Count
        {
            get;
        }

        public abstract PivotItem this[int index]
        {
            get;
        }

        public abstract IEnumerator GetEnumerator();
    }
}
