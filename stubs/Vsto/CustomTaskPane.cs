/*
 * Stand-in for the add-in runtime's custom task pane: a user control docked beside the host's
 * window under a title. It holds its visibility and raises VisibleChanged when the visibility
 * changes.
 */
using System;
using System.Windows.Forms;

namespace Microsoft.Office.Tools
{
    /// <summary>
    /// A task pane that an add-in shows in the host's window.
    /// </summary>
    public sealed class CustomTaskPane : IDisposable
    {
        private bool _visible;

        internal CustomTaskPane(UserControl control, string title)
        {
            Control = control;
            Title = title;
        }

        /// <summary>
        /// The user control the pane shows.
        /// </summary>
        public UserControl Control { get; private set; }

        /// <summary>
        /// The pane's title.
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// Whether the pane is shown; a new pane is hidden.
        /// </summary>
        public bool Visible
        {
            get
            {
                return _visible;
            }

            set
            {
                if (_visible != value)
                {
                    _visible = value;
                    EventHandler handler = VisibleChanged;
                    if (handler != null)
                    {
                        handler(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Raised when the pane is shown or hidden.
        /// </summary>
        public event EventHandler VisibleChanged;

        /// <summary>
        /// Releases the pane's control.
        /// </summary>
        public void Dispose()
        {
            Control.Dispose();
        }
    }
}
