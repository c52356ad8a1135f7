/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the Slicers interface, with only
 * the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for the slicers of a slicer cache or pivot table.
    /// </summary>
    public interface Slicers : IEnumerable
    {
        Slicer this[object Index] { get; }
        int Count { get; }
        Slicer Add(object SlicerDestination, [Optional] object Level, [Optional] object Name, [Optional] object Caption, [Optional] object Top, [Optional] object Left, [Optional] object Width, [Optional] object Height);
    }
}
