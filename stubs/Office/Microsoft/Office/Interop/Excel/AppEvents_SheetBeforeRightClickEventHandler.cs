/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the
 * AppEvents_SheetBeforeRightClickEventHandler event handler, with only the members that the add-in
 * hooks; the in-memory Excel in OfficeStandIn raises it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Handles the event raised when a sheet is right-clicked.
    /// </summary>
    public delegate void AppEvents_SheetBeforeRightClickEventHandler(object Sh, Range Target, ref bool Cancel);
}
