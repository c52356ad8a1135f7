/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the
 * AppEvents_SheetSelectionChangeEventHandler event handler, with only the members that the add-in
 * hooks; the in-memory Excel in OfficeStandIn raises it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Handles the event raised when the selection on a sheet changes.
    /// </summary>
    public delegate void AppEvents_SheetSelectionChangeEventHandler(object Sh, Range Target);
}
