/*
 * Stand-in for Office interop (Microsoft.Office.Core): the
 * _CommandBarButtonEvents_ClickEventHandler event handler, with only the members that the add-in
 * hooks; the in-memory Excel in OfficeStandIn raises it.
 */
namespace Microsoft.Office.Core
{
    /// <summary>
    /// Handles the event raised when the button is clicked.
    /// </summary>
    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);
}
