/*
 * Stand-in for Office interop (Microsoft.Office.Core): the _CommandBarsEvents_OnUpdateEventHandler
 * event handler, with only the members that the add-in hooks; the in-memory Excel in OfficeStandIn
 * raises it.
 */
namespace Microsoft.Office.Core
{
    /// <summary>
    /// Handles the event raised when the command bars change state.
    /// </summary>
    public delegate void _CommandBarsEvents_OnUpdateEventHandler();
}
