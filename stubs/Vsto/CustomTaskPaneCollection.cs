/*
 * Stand-in for the add-in runtime's collection of an add-in's custom task panes: Add creates a
 * hidden pane around a user control, Remove takes one out and releases it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.Office.Tools
{
    /// <summary>
    /// The task panes of one add-in.
    /// </summary>
    public sealed class CustomTaskPaneCollection : IDisposable
    {
        private readonly List<CustomTaskPane> _panes = new List<CustomTaskPane>();

        internal CustomTaskPaneCollection()
        {
        }

        /// <summary>
        /// Adds a hidden pane that shows the control under the title.
        /// </summary>
        public CustomTaskPane Add(UserControl control, string title)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            CustomTaskPane pane = new CustomTaskPane(control, title);
            _panes.Add(pane);
            return pane;
        }

        /// <summary>
        /// Removes the pane and releases it; returns whether it was in the collection.
        /// </summary>
        public bool Remove(CustomTaskPane customTaskPane)
        {
            if (!_panes.Remove(customTaskPane))
            {
                return false;
            }

            customTaskPane.Dispose();
            return true;
        }

        /// <summary>
        /// Removes and releases every pane.
        /// </summary>
        public void Dispose()
        {
            foreach (CustomTaskPane pane in _panes.ToArray())
            {
                Remove(pane);
            }
        }
    }
}
