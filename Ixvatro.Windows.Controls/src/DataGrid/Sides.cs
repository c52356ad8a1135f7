/*
 * The sides of a cell that lie on the edge of the selection box, combined as flags; the selection
 * adorner draws a border on each side given.
 */
using System;

namespace Ixvatro.Windows.Controls.DataGrid
{
    /// <summary>
    /// Sides of a cell.
    /// </summary>
    [Flags]
    public enum Sides
    {
        None = 0,
        Left = 1,
        Top = 2,
        Right = 4,
        Bottom = 8
    }
}
