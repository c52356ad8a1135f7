/*
 * Stand-in for the add-in runtime's ribbon group: it holds its controls and the handlers of its
 * dialog launcher.
 */
using System.Collections.Generic;

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// A labelled group of controls on a ribbon tab.
    /// </summary>
    public class RibbonGroup : RibbonControl
    {
        public RibbonGroup()
        {
            Items = new List<RibbonControl>();
        }

        /// <summary>
        /// The controls in the group.
        /// </summary>
        public IList<RibbonControl> Items { get; private set; }

        /// <summary>
        /// Raised when the group's dialog launcher is clicked.
        /// </summary>
        public event RibbonControlEventHandler DialogLauncherClick;
    }
}
