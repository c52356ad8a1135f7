/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the ChartArea interface, with only
 * the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for the area of a chart.
    /// </summary>
    public interface ChartArea
    {
        double Left { get; set; }
        double Top { get; set; }
    }
}
