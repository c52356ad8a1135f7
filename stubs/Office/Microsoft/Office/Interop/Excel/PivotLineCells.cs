/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the PivotLineCells interface, with
 * only the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for the cells of a pivot line.
    /// </summary>
    public interface PivotLineCells : IEnumerable
    {
        int Count { get; }
        PivotCell this[int Index] { get; }
    }
}
