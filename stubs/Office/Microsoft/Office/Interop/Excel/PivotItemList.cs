/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the PivotItemList interface, with
 * only the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for the items on a line of a pivot table cell.
    /// </summary>
    public interface PivotItemList : IEnumerable
    {
        int Count { get; }
        PivotItem Item(object Index);
    }
}
