/*
 * Stand-in for Office interop (Microsoft.Office.Core): the DocumentProperty interface, with only
 * the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Core
{
    /// <summary>
    /// Stands for a document property.
    /// </summary>
    public interface DocumentProperty
    {
        object Value { get; set; }
    }
}
