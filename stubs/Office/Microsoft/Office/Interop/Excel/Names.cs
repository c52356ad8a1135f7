/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the Names interface, with only the
 * members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for the defined names of a workbook.
    /// </summary>
    public interface Names : IEnumerable
    {
    }
}
