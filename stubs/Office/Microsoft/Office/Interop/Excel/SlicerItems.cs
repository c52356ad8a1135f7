/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the SlicerItems interface, with
 * only the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for the items of a slicer cache level.
    /// </summary>
    public interface SlicerItems : IEnumerable
    {
        SlicerItem this[object Index] { get; }
        int Count { get; }
        SlicerCache Parent { get; }
    }
}
