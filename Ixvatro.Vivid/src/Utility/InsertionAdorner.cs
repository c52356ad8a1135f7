/*
 * The marker that shows where a dragged item will land: a line with a small triangle at each end,
 * drawn along the first or the second half's edge of the target item's container. In a vertical
 * list the line runs across the top or bottom edge; in a horizontal one down the left or right
 * edge. The drag helper flips IsInFirstHalf as the mouse moves and redraws the marker.
 */
namespace Ixvatro.Vivid.Utility
{
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Media;

    /// <summary>
    /// Adorner drawing the insertion line on the target item's container.
    /// </summary>
    public class InsertionAdorner : Adorner
    {
        private const double TriangleSize = 5;

        private static readonly Pen LinePen = CreateFrozen(new Pen(Brushes.Gray, 2));

        private static readonly PathGeometry Triangle = CreateFrozen(new PathGeometry(new[]
        {
            new PathFigure(new Point(0, -TriangleSize), new PathSegment[]
            {
                new LineSegment(new Point(0, TriangleSize), false),
                new LineSegment(new Point(TriangleSize, 0), false)
            }, true)
        }));

        private readonly bool _isSeparatorHorizontal;
        private readonly AdornerLayer _adornerLayer;

        /// <summary>
        /// Creates the marker and adds it to the adorner layer at once.
        /// </summary>
        /// <param name="isSeparatorHorizontal">True for a vertical list, whose items are separated by horizontal lines.</param>
        /// <param name="isInFirstHalf">True when the item lands before the target item.</param>
        /// <param name="adornedElement">The target item's container.</param>
        /// <param name="adornerLayer">The adorner layer of the target item's container.</param>
        public InsertionAdorner(bool isSeparatorHorizontal, bool isInFirstHalf, UIElement adornedElement, AdornerLayer adornerLayer)
            : base(adornedElement)
        {
            _isSeparatorHorizontal = isSeparatorHorizontal;
            IsInFirstHalf = isInFirstHalf;
            _adornerLayer = adornerLayer;
            IsHitTestVisible = false;

            _adornerLayer.Add(this);
        }

        /// <summary>
        /// Gets or sets whether the line is drawn on the leading (top or left) edge.
        /// </summary>
        public bool IsInFirstHalf { get; set; }

        /// <summary>
        /// Removes the marker from the adorner layer.
        /// </summary>
        public void Detach()
        {
            _adornerLayer.Remove(this);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Size size = AdornedElement.RenderSize;
            Point start;
            Point end;
            if (_isSeparatorHorizontal)
            {
                double y = IsInFirstHalf ? 0 : size.Height;
                start = new Point(0, y);
                end = new Point(size.Width, y);
            }
            else
            {
                double x = IsInFirstHalf ? 0 : size.Width;
                start = new Point(x, 0);
                end = new Point(x, size.Height);
            }

            drawingContext.DrawLine(LinePen, start, end);
            DrawTriangle(drawingContext, start, _isSeparatorHorizontal ? 0 : 90);
            DrawTriangle(drawingContext, end, _isSeparatorHorizontal ? 180 : 270);
        }

        private static void DrawTriangle(DrawingContext drawingContext, Point origin, double angle)
        {
            drawingContext.PushTransform(new TranslateTransform(origin.X, origin.Y));
            drawingContext.PushTransform(new RotateTransform(angle));
            drawingContext.DrawGeometry(LinePen.Brush, null, Triangle);
            drawingContext.Pop();
            drawingContext.Pop();
        }

        private static T CreateFrozen<T>(T freezable) where T : Freezable
        {
            freezable.Freeze();
            return freezable;
        }
    }
}
