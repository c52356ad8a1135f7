/*
 * Shows a faded copy of a dragged element in a separate borderless, topmost window that follows
 * the cursor, and swaps in a delete cursor whenever the pointer check against that window fails.
 * Initialize stores the element, builds and shows the floating window, then attaches GiveFeedback
 * and QueryContinueDrag handlers to the content of the element's host window. During a drag those
 * handlers run repeatedly: one moves the window to the cursor, the other picks the window's
 * visibility and the cursor. Cleanup must follow each Initialize to detach the handlers, restore
 * AllowDrop, close the window and clear the override cursor. Dispose releases the cursor.
 */
namespace Ixvatro.Windows.Controls.DragAndDrop
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using Ixvatro.Windows.Controls.Properties;
    
    public class DragVisual : IDisposable
    {
        /// <summary>
        /// Opacity given to the floating window, so the copy is drawn at half strength.
        /// </summary>
        private const double Opacity = 0.5;
        /// <summary>
        /// Built once from an embedded resource byte array, owned by this instance and released in
        /// Dispose.
        /// </summary>
        private readonly Cursor _deleteCursor;
        private FrameworkElement _dragScope;
        private Window _dragVisualWindow;
        /// <summary>
        /// AllowDrop value of the drag scope before Initialize changed it, so Cleanup can put it
        /// back.
        /// </summary>
        private bool _oldAllowDrop;
        private UIElement _uiElement;

        /// <summary>
        /// Created once in the constructor, so the same delegate instances are used to attach in
        /// Initialize and to detach in Cleanup.
        /// </summary>
        private readonly GiveFeedbackEventHandler _giveFeedbackHandler;
        private readonly QueryContinueDragEventHandler _queryContinueDragHandler;

        public DragVisual()
        {
            _deleteCursor = new Cursor(new MemoryStream(Resources.DragDropDeleteCursor));
            _giveFeedbackHandler = GiveFeedbackHandler;
            _queryContinueDragHandler = QueryContinueDrag;
        }

        /// <summary>
        /// The element should already be measured, because its DesiredSize sizes the copy. If
        /// WpfHelper finds no host Window, only the floating window is created and no drag handlers
        /// are attached.
        /// </summary>
        public void Initialize(UIElement element)
        {
            _uiElement = element;
            CreateDragVisualWindow();
            Window window = WpfHelper.GetVisualTreeAncestor<Window>(_uiElement as FrameworkElement);
            InitializeEventHandlers(window);
        }

        private void InitializeEventHandlers(Window window)
        {
            // If there is no window, or its content is not a FrameworkElement, nothing is
            // attached.
            if (window != null)
            {
                _dragScope = window.Content as FrameworkElement;
                if (_dragScope != null)
                {
                    _oldAllowDrop = _dragScope.AllowDrop;
                    // Makes the whole content a drop target for the duration of the drag. The
                    // previous value is saved just above.
                    _dragScope.AllowDrop = true;
                    _dragScope.GiveFeedback += _giveFeedbackHandler;
                    _dragScope.QueryContinueDrag += _queryContinueDragHandler;
                }
            }
        }

        /// <summary>
        /// Each step checks for null, so this can run even when no scope was hooked. Clearing the
        /// override cursor keeps the delete cursor from outliving the drag.
        /// </summary>
        public void Cleanup()
        {
            if (_dragScope != null)
            {
                _dragScope.GiveFeedback -= _giveFeedbackHandler;
                _dragScope.QueryContinueDrag -= _queryContinueDragHandler;
                _dragScope.AllowDrop = _oldAllowDrop;
            }

            DestroyDragVisualWindow();
            Mouse.OverrideCursor = null;
        }

        private void CreateDragVisualWindow()
        {
            // WPF requires WindowStyle.None when AllowsTransparency is true. Together with the
            // null background, this makes only the copied element visible.
            _dragVisualWindow = new Window
            {
                AllowsTransparency = true,
                AllowDrop = false,
                Background = null,
                IsHitTestVisible = false,
                Opacity = Opacity,
                ShowInTaskbar = false,
                SizeToContent = SizeToContent.WidthAndHeight,
                Topmost = true,
                WindowStyle = WindowStyle.None
            };

            // Runs once the native handle exists. It adds the layered and transparent extended
            // styles so mouse input passes through the window to whatever lies under it.
            _dragVisualWindow.SourceInitialized += (sender, args) =>
            {
                var hwndSource = PresentationSource.FromVisual(_dragVisualWindow) as HwndSource;
                if (hwndSource != null)
                {
                    int extendedStyle = NativeMethods.GetWindowLongPtr(hwndSource.Handle, NativeMethods.GWL_EXSTYLE);
                    var newStyle = new IntPtr(extendedStyle | NativeMethods.WS_EX_LAYERED | NativeMethods.WS_EX_TRANSPARENT);
                    NativeMethods.SetWindowLongPtr(hwndSource.CreateHandleRef(), NativeMethods.GWL_EXSTYLE, newStyle);
                }
            };

            // The VisualBrush mirrors the element live. If the element was never measured, its
            // DesiredSize is zero and the window shows nothing.
            var rectangle = new Rectangle
            {
                Width = _uiElement.DesiredSize.Width, 
                Height = _uiElement.DesiredSize.Height, 
                Fill = new VisualBrush(_uiElement)
            };

            _dragVisualWindow.Content = rectangle;

            // The window is positioned before Show, so it first appears at the cursor rather than
            // at a default spot.
            UpdateDragVisualWindowLocation();
            _dragVisualWindow.Show();
        }

        private void UpdateDragVisualWindowLocation()
        {
            if (_dragVisualWindow != null)
            {
                NativeMethods.Win32Point win32Point = default(NativeMethods.Win32Point);
                // If the cursor position cannot be read, the window keeps its last position.
                if (!NativeMethods.GetCursorPos(ref win32Point))
                {
                    return;
                }

                _dragVisualWindow.Left = win32Point.X;
                _dragVisualWindow.Top = win32Point.Y;
            }
        }

        private void DestroyDragVisualWindow()
        {
            if (_dragVisualWindow != null)
            {
                _dragVisualWindow.Close();
                // Setting the field to null makes later location updates and repeated destroy
                // calls do nothing.
                _dragVisualWindow = null;
            }
        }

        private void GiveFeedbackHandler(object sender, GiveFeedbackEventArgs e)
        {
            var windows = new Collection<Window>
            {
                _dragVisualWindow
            };

            // A fresh one-item collection is built on every feedback event and passed to the
            // shared pointer check.
            if (DragAndDrop.IsMouseOverAnyWindow(windows))
            {
                _dragVisualWindow.Visibility = Visibility.Visible;
                Mouse.OverrideCursor = null;
                e.UseDefaultCursors = true;
            }
            else
            {
                _dragVisualWindow.Visibility = Visibility.Hidden;
                Mouse.OverrideCursor = _deleteCursor;
                // Turning off default cursors keeps the drop-effect cursor from replacing the
                // delete cursor.
                e.UseDefaultCursors = false;
            }

            // Marked handled so no further handler changes the cursor chosen here.
            e.Handled = true;
        }

        /// <summary>
        /// Only repositions the window. The drag's Action is left untouched, so continuing,
        /// dropping and cancelling keep their default behavior.
        /// </summary>
        private void QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            UpdateDragVisualWindowLocation();
        }

        /// <summary>
        /// Releases only the cursor. Detaching handlers and closing the window are left to Cleanup.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _deleteCursor.Dispose();
                Mouse.OverrideCursor = null;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes the underlying unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
