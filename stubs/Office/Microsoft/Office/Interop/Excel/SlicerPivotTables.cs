/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the SlicerPivotTables interface,
 * with only the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for the pivot tables a slicer cache filters.
    /// </summary>
    public interface SlicerPivotTables : IEnumerable
    {
        void AddPivotTable(PivotTable PivotTable);
        void RemovePivotTable(object PivotTable);
        PivotTable this[object Index] { get; }
        int Count { get; }
        SlicerCache Parent { get; }
    }
}
