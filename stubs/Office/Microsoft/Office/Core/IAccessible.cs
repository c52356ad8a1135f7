/*
 * Stand-in for Office interop (Microsoft.Office.Core): the IAccessible interface, with only the
 * members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Core
{
    /// <summary>
    /// Stands for the accessibility interface of command bar objects.
    /// </summary>
    public interface IAccessible
    {
    }
}
