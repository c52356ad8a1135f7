/*
 * Stand-in for Office interop (Microsoft.Office.Core): the COMAddIn interface, with only the
 * members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Core
{
    /// <summary>
    /// Stands for a COM add-in.
    /// </summary>
    public interface COMAddIn
    {
        string Description { get; }
        bool Connect { get; set; }
    }
}
