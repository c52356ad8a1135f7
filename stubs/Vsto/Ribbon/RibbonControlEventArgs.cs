/*
 * Stand-in for the add-in runtime's ribbon control event data: the control that raised the event.
 */
using System;

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// Data of an event raised by a ribbon control.
    /// </summary>
    public class RibbonControlEventArgs : EventArgs
    {
        public RibbonControlEventArgs(RibbonControl control)
        {
            Control = control;
        }

        /// <summary>
        /// The control that raised the event.
        /// </summary>
        public RibbonControl Control { get; private set; }
    }
}
