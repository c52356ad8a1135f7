/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the DocEvents_Event interface, with
 * only the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for the events of a worksheet.
    /// </summary>
    public interface DocEvents_Event
    {
        event DocEvents_ActivateEventHandler Activate;
        event DocEvents_BeforeDoubleClickEventHandler BeforeDoubleClick;
        event DocEvents_PivotTableUpdateEventHandler PivotTableUpdate;
    }
}
