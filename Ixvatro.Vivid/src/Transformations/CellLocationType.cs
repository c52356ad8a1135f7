/*
 * Where a worksheet cell lies relative to a pivot table: outside it, or as a value, item,
 * subtotal, total, field, page item or blank cell. Any other case is Unknown.
 */
namespace Ixvatro.Vivid.Transformations
{
    public enum CellLocationType
    {
        NonPivotTable,
        PivotCellValue,
        PivotCellPivotItem,
        PivotCellSubtotal,
        PivotCellGrandTotal,
        PivotCellDataField,
        PivotCellPivotField,
        PivotCellPageFieldItem,
        PivotCellCustomSubtotal,
        PivotCellDataPivotField,
        PivotCellBlankCell,
        Unknown
    }
}
