/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the PivotAxis interface, with only
 * the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for a row or column axis of a pivot table.
    /// </summary>
    public interface PivotAxis
    {
        PivotLines PivotLines { get; }
    }
}
