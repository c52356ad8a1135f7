/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the PivotFields interface, with
 * only the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
using System.Collections;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for the fields of a pivot table or cube field.
    /// </summary>
    public interface PivotFields : IEnumerable
    {
        int Count { get; }
        object Item(object Index);
        [IndexerName("_Default")]
        PivotField this[object Index] { get; }
    }
}
