/*
 * Adorner that outlines a cell with a pen looked up by key in the Generic theme dictionary; if the
 * key is missing or its value is not a Pen, nothing is drawn.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Ixvatro.Windows.Controls.DataGrid
{
  public class DataGridCellErrorAdorner : Adorner
  {
    private readonly string penResourceKey;

    public DataGridCellErrorAdorner(UIElement adornedElement, string penResourceKey)
      : base(adornedElement)
    {
      this.penResourceKey = penResourceKey;
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
      // The pen is looked up again on every render. The four lines trace the adorned element's
      // rendered bounds from its top-left corner.
      if (WpfHelper.FindGenericThemeResource(penResourceKey) is Pen pen)
      {
        Rect rectangle = new Rect(AdornedElement.RenderSize);
        drawingContext.DrawLine(pen, rectangle.TopLeft, rectangle.BottomLeft);
        drawingContext.DrawLine(pen, rectangle.TopLeft, rectangle.TopRight);
        drawingContext.DrawLine(pen, rectangle.TopRight, rectangle.BottomRight);
        drawingContext.DrawLine(pen, rectangle.BottomLeft, rectangle.BottomRight);
      }
    }
  }
}
