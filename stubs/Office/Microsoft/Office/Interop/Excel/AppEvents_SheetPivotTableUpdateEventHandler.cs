/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the
 * AppEvents_SheetPivotTableUpdateEventHandler event handler, with only the members that the add-in
 * hooks; the in-memory Excel in OfficeStandIn raises it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Handles the event raised when a pivot table on a sheet is updated.
    /// </summary>
    public delegate void AppEvents_SheetPivotTableUpdateEventHandler(object Sh, PivotTable Target);
}
