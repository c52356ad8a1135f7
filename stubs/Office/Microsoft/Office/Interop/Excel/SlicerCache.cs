/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the SlicerCache interface, with
 * only the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for the cache behind slicers.
    /// </summary>
    public interface SlicerCache
    {
        void ClearManualFilter();
        void Delete();
        int Index { get; }
        string Name { get; set; }
        XlSlicerCrossFilterType CrossFilterType { get; set; }
        XlSlicerSort SortItems { get; set; }
        bool ShowAllItems { get; set; }
        bool SortUsingCustomLists { get; set; }
        string SourceName { get; }
        XlPivotTableSourceType SourceType { get; }
        object VisibleSlicerItemsList { get; set; }
        SlicerCaches Parent { get; }
        SlicerPivotTables PivotTables { get; }
        SlicerCacheLevels SlicerCacheLevels { get; }
        Slicers Slicers { get; }
        WorkbookConnection WorkbookConnection { get; }
    }
}
