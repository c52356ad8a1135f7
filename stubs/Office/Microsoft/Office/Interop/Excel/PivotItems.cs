/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the PivotItems interface, with only
 * the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for the items of a pivot field.
    /// </summary>
    public interface PivotItems : IEnumerable
    {
        int Count { get; }
        object Item(object Index);
    }
}
