/*
 * One level of a slicer cache. It reports its name, ordinal and item count, and it exposes the
 * level's slicer items, cross-filter type and sort order. Parent leads back to the owning slicer
 * cache.
 */
namespace Ixvatro.ReportInterface
{
    public abstract class SlicerCacheLevel
    {
        public abstract int Count
        {
            get;
        }

        public abstract SlicerCrossFilterType CrossFilterType
        {
            get; set;
        }

        public abstract string Name
        {
            get;
        }

        public abstract int Ordinal
        {
            get;
        }

        public abstract SlicerCache Parent
        {
            get;
        }

        public abstract SlicerItems SlicerItems
        {
            get;
        }

        public abstract SlicerSort SortItems
        {
            get; set;
        }

        /// <summary>
        /// Typed as object, so callers must cast to whatever list shape the implementation returns.
        /// </summary>
        public abstract object VisibleSlicerItemsList
        {
            get;
        }
    }
}
