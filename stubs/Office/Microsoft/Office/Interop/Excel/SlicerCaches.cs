/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the SlicerCaches interface, with
 * only the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for the slicer caches of a workbook.
    /// </summary>
    public interface SlicerCaches : IEnumerable
    {
        SlicerCache this[object Index] { get; }
        int Count { get; }
        Workbook Parent { get; }
        SlicerCache Add(object Source, object SourceField, [Optional] object Name);
    }
}
