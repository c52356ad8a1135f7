/*
 * Read-only, countable and enumerable list of pivot items accessed by position; unlike PivotItems,
 * it has no Initialize.
 */
using System.Collections;

namespace Ixvatro.ReportInterface
{
    public abstract class PivotItemList : IEnumerable
    {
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
