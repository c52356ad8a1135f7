/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the SlicerCacheLevel interface,
 * with only the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for a level of an OLAP slicer cache.
    /// </summary>
    public interface SlicerCacheLevel
    {
        int Count { get; }
        string Name { get; }
        int Ordinal { get; }
        object VisibleSlicerItemsList { get; }
        XlSlicerCrossFilterType CrossFilterType { get; set; }
        XlSlicerSort SortItems { get; set; }
        SlicerCache Parent { get; }
        SlicerItems SlicerItems { get; }
    }
}
