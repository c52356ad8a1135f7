/*
 * Stand-in for Office interop (Microsoft.Office.Core): the CustomXMLPart interface, with only the
 * members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Core
{
    /// <summary>
    /// Stands for a custom XML part.
    /// </summary>
    public interface CustomXMLPart
    {
        string NamespaceURI { get; }
        string XML { get; }
        void Delete();
        CustomXMLNode DocumentElement { get; }
    }
}
