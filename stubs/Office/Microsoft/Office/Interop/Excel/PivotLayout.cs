/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the PivotLayout interface, with
 * only the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for the pivot layout of a chart.
    /// </summary>
    public interface PivotLayout
    {
        PivotTable PivotTable { get; }
    }
}
