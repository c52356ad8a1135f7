/*
 * Adorner that draws the selection border on the given sides of a cell, so a block of selected
 * cells shows one outline around the whole block.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Ixvatro.Windows.Controls.DataGrid
{
  public class DataGridCellSelectionAdorner : Adorner
  {
    private static readonly Pen SelectionPen = CreateSelectionPen();

    private readonly Sides sides;

    public DataGridCellSelectionAdorner(DataGridCell adornedElement, Sides sides)
      : base(adornedElement)
    {
      this.sides = sides;
      IsHitTestVisible = false;
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
      // Each flagged side is traced along the adorned cell's rendered bounds.
      Rect rectangle = new Rect(AdornedElement.RenderSize);
      if ((sides & Sides.Left) != 0)
        drawingContext.DrawLine(SelectionPen, rectangle.TopLeft, rectangle.BottomLeft);
      if ((sides & Sides.Top) != 0)
        drawingContext.DrawLine(SelectionPen, rectangle.TopLeft, rectangle.TopRight);
      if ((sides & Sides.Right) != 0)
        drawingContext.DrawLine(SelectionPen, rectangle.TopRight, rectangle.BottomRight);
      if ((sides & Sides.Bottom) != 0)
        drawingContext.DrawLine(SelectionPen, rectangle.BottomLeft, rectangle.BottomRight);
    }

    private static Pen CreateSelectionPen()
    {
      Pen pen = new Pen(Brushes.Black, 2);
      pen.Freeze();
      return pen;
    }
  }
}
