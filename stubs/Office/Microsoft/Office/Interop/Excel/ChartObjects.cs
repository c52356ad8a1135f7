/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the ChartObjects interface, with
 * only the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for the embedded charts of a sheet.
    /// </summary>
    public interface ChartObjects : IEnumerable
    {
    }
}
