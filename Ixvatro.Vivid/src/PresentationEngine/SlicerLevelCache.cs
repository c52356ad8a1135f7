/*
 * A slicer cache for one level of a hierarchy. Its source name is the unique name of the level,
 * which Slicer prefers over the hierarchy's when it looks for the workbook slicer cache.
 */
using Ixvatro.ReportInterface;
using Ixvatro.Vivid.Model;

namespace Ixvatro.Vivid.PresentationEngine
{
    /// <summary>
    /// Source name of a slicer's level, taken from a level cache or from an Excel slicer cache
    /// level.
    /// </summary>
    public class SlicerLevelCache : SlicerCache
    {
        /// <summary>
        /// Takes the level item's unique name as the source name, e.g. "[Date].[Calendar].[Year]".
        /// </summary>
        /// <param name="item">The level item the slicer is made for.</param>
        public SlicerLevelCache(CubeItemCache item)
            : base(item)
        {
        }

        /// <summary>
        /// Takes the unique name of an Excel slicer cache level.
        /// </summary>
        /// <param name="slicerCacheLevel">The workbook's slicer cache level.</param>
        public SlicerLevelCache(SlicerCacheLevel slicerCacheLevel)
            : base(slicerCacheLevel.Name)
        {
        }
    }
}
