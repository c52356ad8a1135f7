/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the
 * AppEvents_NewWorkbookEventHandler event handler, with only the members that the add-in hooks;
 * the in-memory Excel in OfficeStandIn raises it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Handles the event raised when a new workbook is created.
    /// </summary>
    public delegate void AppEvents_NewWorkbookEventHandler(Workbook Wb);
}
