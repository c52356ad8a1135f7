/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the
 * DocEvents_PivotTableUpdateEventHandler event handler, with only the members that the add-in
 * hooks; the in-memory Excel in OfficeStandIn raises it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Handles the event raised when a pivot table on the sheet is updated.
    /// </summary>
    public delegate void DocEvents_PivotTableUpdateEventHandler(PivotTable Target);
}
