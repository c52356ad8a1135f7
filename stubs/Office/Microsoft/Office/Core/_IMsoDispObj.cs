/*
 * Stand-in for Office interop (Microsoft.Office.Core): the _IMsoDispObj interface, with only the
 * members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Core
{
    /// <summary>
    /// Stands for the base of Office dispatch interfaces.
    /// </summary>
    public interface _IMsoDispObj
    {
    }
}
