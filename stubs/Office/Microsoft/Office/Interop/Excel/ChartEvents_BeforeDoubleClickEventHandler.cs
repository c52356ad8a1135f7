/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the
 * ChartEvents_BeforeDoubleClickEventHandler event handler, with only the members that the add-in
 * hooks; the in-memory Excel in OfficeStandIn raises it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Handles the event raised when the chart is double-clicked.
    /// </summary>
    public delegate void ChartEvents_BeforeDoubleClickEventHandler(int ElementID, int Arg1, int Arg2, ref bool Cancel);
}
