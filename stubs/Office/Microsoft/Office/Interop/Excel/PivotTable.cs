/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the PivotTable interface, with only
 * the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for a pivot table.
    /// </summary>
    public interface PivotTable
    {
        string Name { get; }
        string Tag { get; set; }
        string MDX { get; }
        int CacheIndex { get; set; }
        XlPivotTableVersionList Version { get; }
        bool ViewCalculatedMembers { get; set; }
        bool CalculatedMembersInFilters { get; set; }
        bool ManualUpdate { get; set; }
        CubeFields CubeFields { get; }
        CalculatedMembers CalculatedMembers { get; }
        Range DataBodyRange { get; }
        Range TableRange1 { get; }
        Range TableRange2 { get; }
        PivotAxis PivotRowAxis { get; }
        PivotAxis PivotColumnAxis { get; }
        Slicers Slicers { get; }
        PivotFields DataFields { get; }
        PivotFields RowFields { get; }
        PivotFields ColumnFields { get; }
        PivotFields PageFields { get; }
        object PivotFields([Optional] object Index);
        PivotCache PivotCache();
        bool RefreshTable();
        void Update();
        PivotField AddDataField(object Field, [Optional] object Caption, [Optional] object Function);
        dynamic Parent { get; }
    }
}
