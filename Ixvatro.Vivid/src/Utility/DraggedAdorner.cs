/*
 * The preview that follows the mouse while an item is dragged: the dragged data shown through the
 * source list's drag template, half transparent, in the adorner layer of the source list. The
 * drag helper moves it by the distance the mouse has travelled since the press and detaches it
 * when the drag ends or leaves the host.
 */
namespace Ixvatro.Vivid.Utility
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;

    /// <summary>
    /// Adorner showing the dragged data at an offset from the element it was dragged from.
    /// </summary>
    public class DraggedAdorner : Adorner
    {
        private readonly ContentPresenter _contentPresenter;
        private readonly AdornerLayer _adornerLayer;
        private double _left;
        private double _top;

        /// <summary>
        /// Creates the preview and adds it to the adorner layer at once.
        /// </summary>
        /// <param name="dragDropData">The dragged data.</param>
        /// <param name="dragDropTemplate">The template that shows the data, or null for its default look.</param>
        /// <param name="adornedElement">The container of the dragged item.</param>
        /// <param name="adornerLayer">The adorner layer of the source list.</param>
        public DraggedAdorner(object dragDropData, DataTemplate dragDropTemplate, UIElement adornedElement, AdornerLayer adornerLayer)
            : base(adornedElement)
        {
            _adornerLayer = adornerLayer;
            _contentPresenter = new ContentPresenter
            {
                Content = dragDropData,
                ContentTemplate = dragDropTemplate,
                Opacity = 0.7
            };
            AddVisualChild(_contentPresenter);
            IsHitTestVisible = false;

            _adornerLayer.Add(this);
        }

        /// <summary>
        /// Moves the preview to the given offset from the dragged item's container.
        /// </summary>
        public void SetPosition(double left, double top)
        {
            _left = left;
            _top = top;
            if (_adornerLayer != null)
            {
                _adornerLayer.Update(AdornedElement);
            }
        }

        /// <summary>
        /// Removes the preview from the adorner layer.
        /// </summary>
        public void Detach()
        {
            _adornerLayer.Remove(this);
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _contentPresenter;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _contentPresenter.Measure(constraint);
            return _contentPresenter.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _contentPresenter.Arrange(new Rect(finalSize));
            return finalSize;
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            var result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(_left, _top));
            return result;
        }
    }
}
