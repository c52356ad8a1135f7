/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the PivotCaches interface, with
 * only the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for the pivot caches of a workbook.
    /// </summary>
    public interface PivotCaches : IEnumerable
    {
        PivotCache Create(XlPivotTableSourceType SourceType, [Optional] object SourceData, [Optional] object Version);
    }
}
