/*
 * Stand-in for the add-in runtime's ribbon menu: it holds its items and the ItemsLoading handlers
 * a dynamic menu fills itself with when opened.
 */
using System.Collections.Generic;

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// A menu of controls on a ribbon or inside another menu.
    /// </summary>
    public class RibbonMenu : RibbonControl
    {
        public RibbonMenu()
        {
            Items = new List<RibbonControl>();
        }

        /// <summary>
        /// The controls in the menu.
        /// </summary>
        public IList<RibbonControl> Items { get; private set; }

        /// <summary>
        /// Raised when the menu is opened, before its items are shown.
        /// </summary>
        public event RibbonControlEventHandler ItemsLoading;
    }
}
