/*
 * Stand-in for Office interop (Microsoft.Office.Core): the CustomXMLParts interface, with only the
 * members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Core
{
    /// <summary>
    /// Stands for the custom XML parts of a workbook.
    /// </summary>
    public interface CustomXMLParts : _CustomXMLParts
    {
        CustomXMLPart SelectByID(string Id);
    }
}
