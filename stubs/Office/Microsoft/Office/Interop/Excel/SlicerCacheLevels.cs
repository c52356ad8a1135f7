/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the SlicerCacheLevels interface,
 * with only the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for the levels of a slicer cache.
    /// </summary>
    public interface SlicerCacheLevels : IEnumerable
    {
        SlicerCacheLevel this[object Index] { get; }
        int Count { get; }
        SlicerCache Parent { get; }
    }
}
