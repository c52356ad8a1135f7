/*
 * Stand-in for the add-in runtime's ribbon menu: it holds its items and raises ItemsLoading when
 * PerformItemsLoading plays the user opening it, so a dynamic menu can fill itself first.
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

        /// <summary>
        /// Opens the menu and returns the items it then shows.
        /// </summary>
        public IList<RibbonControl> PerformItemsLoading()
        {
            Raise(ItemsLoading);
            return Items;
        }
    }
}
