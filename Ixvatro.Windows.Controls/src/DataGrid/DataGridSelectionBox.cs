/*
 * Bounding box of a data grid's cell selection: Top and Bottom are row indexes into the grid's
 * Items, Left and Right are column display indexes. A value type, so the grid's field can be
 * updated edge by edge.
 */
namespace Ixvatro.Windows.Controls.DataGrid
{
    /// <summary>
    /// The edges of a cell selection.
    /// </summary>
    public struct DataGridSelectionBox
    {
        /// <summary>
        /// Gets or sets the display index of the leftmost selected column.
        /// </summary>
        public int Left { get; set; }

        /// <summary>
        /// Gets or sets the display index of the rightmost selected column.
        /// </summary>
        public int Right { get; set; }

        /// <summary>
        /// Gets or sets the index of the first selected row.
        /// </summary>
        public int Top { get; set; }

        /// <summary>
        /// Gets or sets the index of the last selected row.
        /// </summary>
        public int Bottom { get; set; }
    }
}
