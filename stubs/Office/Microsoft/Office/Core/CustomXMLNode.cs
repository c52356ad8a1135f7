/*
 * Stand-in for Office interop (Microsoft.Office.Core): the CustomXMLNode interface, with only the
 * members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Core
{
    /// <summary>
    /// Stands for a node of a custom XML part.
    /// </summary>
    public interface CustomXMLNode
    {
        string Text { get; }
        CustomXMLNodes ChildNodes { get; }
    }
}
