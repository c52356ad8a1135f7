/*
 * Starts drags of view models with a floating copy of the dragged element, and tells whether the
 * pointer is over any of the application's windows (every presentation source of this process,
 * so task panes hosted in another program count too), leaving out the windows given. A drag that
 * ends with no drop effect outside every such window counts as a drag out of the application.
 */
namespace Ixvatro.Windows.Controls.DragAndDrop
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;

    public static class DragAndDrop
    {
        /// <summary>
        /// Drags the data from the element while the left button is down, showing a copy of the
        /// element under the cursor. Returns true when the drag ended outside the application.
        /// </summary>
        public static bool DoDragDrop(MouseEventArgs e, DependencyObject dependencyObject, object data)
        {
            if (e.LeftButton != MouseButtonState.Pressed || dependencyObject == null || data == null)
            {
                return false;
            }

            DragDropEffects effects;
            using (var dragVisual = new DragVisual())
            {
                var element = dependencyObject as UIElement;
                if (element != null)
                {
                    dragVisual.Initialize(element);
                }

                try
                {
                    effects = DragDrop.DoDragDrop(dependencyObject, data, DragDropEffects.All);
                }
                finally
                {
                    dragVisual.Cleanup();
                }
            }

            return effects == DragDropEffects.None && !IsMouseOverAnyWindow(Enumerable.Empty<Window>());
        }

        /// <summary>
        /// Returns whether the pointer is over the root element of any presentation source of this
        /// process other than the given windows.
        /// </summary>
        public static bool IsMouseOverAnyWindow(IEnumerable<Window> windows)
        {
            var excluded = new HashSet<Visual>(windows.Where(w => w != null));
            foreach (PresentationSource source in PresentationSource.CurrentSources)
            {
                var root = source.RootVisual as UIElement;
                if (root == null || excluded.Contains(root) || !root.IsVisible)
                {
                    continue;
                }

                Point position = NativeMethods.GetMousePosition(root);
                if (new Rect(root.RenderSize).Contains(position))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
