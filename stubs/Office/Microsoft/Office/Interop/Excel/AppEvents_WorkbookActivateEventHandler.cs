/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the
 * AppEvents_WorkbookActivateEventHandler event handler, with only the members that the add-in
 * hooks; the in-memory Excel in OfficeStandIn raises it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Handles the event raised when a workbook becomes active.
    /// </summary>
    public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);
}
