/*
 * Abstract wrapper for one cell of a pivot table, reached through Range.PivotCell and bound by
 * Initialize. It exposes the cell type, the row and column items and lines, and the data field,
 * pivot field and pivot item behind the cell.
 */
namespace Ixvatro.ReportInterface
{
    /// <summary>
    /// 
    /// </summary>
    public abstract class PivotCell
    {
        /// <summary>
        /// Initializes the specified pivot cell.
        /// </summary>
        /// <param name="pivotCell">The native pivot cell object.</param>
        /// <returns></returns>
        public abstract PivotCell Initialize(object pivotCell);

        public abstract PivotItemList ColumnItems { get; }

        public abstract PivotItemList RowItems { get; }

        public abstract PivotItem PivotItem { get; }

        public abstract PivotCellType PivotCellType { get; }

        public abstract PivotField DataField { get; }

        public abstract PivotLine PivotColumnLine { get; }

        public abstract PivotLine PivotRowLine { get; }

        public abstract PivotField PivotField { get; }
    }
}
