/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the Chart interface, with only the
 * members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for a chart.
    /// </summary>
    public interface Chart
    {
        PivotLayout PivotLayout { get; }
        ChartArea ChartArea { get; }
        string Name { get; set; }
        object Parent { get; }
        event ChartEvents_BeforeDoubleClickEventHandler BeforeDoubleClick;
    }
}
