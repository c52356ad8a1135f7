/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the
 * AppEvents_SheetChangeEventHandler event handler, with only the members that the add-in hooks;
 * the in-memory Excel in OfficeStandIn raises it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Handles the event raised when cells on a sheet change.
    /// </summary>
    public delegate void AppEvents_SheetChangeEventHandler(object Sh, Range Target);
}
