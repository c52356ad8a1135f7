/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the PivotCell interface, with only
 * the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for a cell of a pivot table.
    /// </summary>
    public interface PivotCell
    {
        PivotItemList ColumnItems { get; }
        PivotItemList RowItems { get; }
        PivotItem PivotItem { get; }
        XlPivotCellType PivotCellType { get; }
        PivotField DataField { get; }
        PivotField PivotField { get; }
        PivotLine PivotColumnLine { get; }
        PivotLine PivotRowLine { get; }
    }
}
