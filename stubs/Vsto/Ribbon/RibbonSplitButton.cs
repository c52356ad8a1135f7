/*
 * Stand-in for the add-in runtime's ribbon split button: a button part that raises Click and a
 * menu part that holds items.
 */
using System.Collections.Generic;

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// A button with an attached menu of further controls.
    /// </summary>
    public class RibbonSplitButton : RibbonControl
    {
        public RibbonSplitButton()
        {
            Items = new List<RibbonControl>();
        }

        /// <summary>
        /// The controls in the attached menu.
        /// </summary>
        public IList<RibbonControl> Items { get; private set; }

        /// <summary>
        /// Raised when the button part is clicked.
        /// </summary>
        public event RibbonControlEventHandler Click;

        /// <summary>
        /// Clicks the button part.
        /// </summary>
        public void PerformClick()
        {
            Raise(Click);
        }
    }
}
