/*
 * Stand-in for Office interop (Microsoft.Office.Core): the CustomXMLNodes interface, with only the
 * members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
using System.Collections;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// Stands for the child nodes of a custom XML node.
    /// </summary>
    public interface CustomXMLNodes : IEnumerable
    {
        int Count { get; }
        CustomXMLNode this[int Index] { get; }
    }
}
