/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the PivotLines interface, with only
 * the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for the lines of a pivot axis.
    /// </summary>
    public interface PivotLines : IEnumerable
    {
        int Count { get; }
        PivotLine this[int Index] { get; }
    }
}
