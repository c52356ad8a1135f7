/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the DocEvents_ActivateEventHandler
 * event handler, with only the members that the add-in hooks; the in-memory Excel in OfficeStandIn
 * raises it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Handles the event raised when the sheet becomes active.
    /// </summary>
    public delegate void DocEvents_ActivateEventHandler();
}
