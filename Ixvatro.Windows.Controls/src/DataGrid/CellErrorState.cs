/*
 * Validation state of a data grid cell: None shows no adorner, Warning outlines the cell with the
 * warning pen and Error with the error pen.
 */
namespace Ixvatro.Windows.Controls.DataGrid
{
    /// <summary>
    /// Error state of a cell.
    /// </summary>
    public enum CellErrorState
    {
        None,
        Warning,
        Error
    }
}
