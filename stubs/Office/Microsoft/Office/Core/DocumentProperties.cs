/*
 * Stand-in for Office interop (Microsoft.Office.Core): the DocumentProperties interface, with only
 * the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
using System.Collections;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// Stands for the document properties of a workbook.
    /// </summary>
    public interface DocumentProperties : IEnumerable
    {
        DocumentProperty this[object Index] { get; }
    }
}
