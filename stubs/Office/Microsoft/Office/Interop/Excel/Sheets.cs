/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the Sheets interface, with only the
 * members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for the sheets of a workbook.
    /// </summary>
    public interface Sheets : IEnumerable
    {
        object Add([Optional] object Before, [Optional] object After, [Optional] object Count, [Optional] object Type);
        object this[object Index] { get; }
    }
}
