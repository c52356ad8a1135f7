/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the ChartObject interface, with
 * only the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for an embedded chart.
    /// </summary>
    public interface ChartObject
    {
        Chart Chart { get; }
    }
}
