/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the PivotLine interface, with only
 * the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for a line on a pivot axis.
    /// </summary>
    public interface PivotLine
    {
        PivotLineCells PivotLineCells { get; }
        int Position { get; }
    }
}
