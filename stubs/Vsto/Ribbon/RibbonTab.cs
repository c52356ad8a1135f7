/*
 * Stand-in for the add-in runtime's ribbon tab: a label and the groups it holds.
 */
using System.Collections.Generic;

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// A tab of the ribbon.
    /// </summary>
    public class RibbonTab : RibbonControl
    {
        public RibbonTab()
        {
            Groups = new List<RibbonGroup>();
        }

        /// <summary>
        /// The groups on the tab.
        /// </summary>
        public IList<RibbonGroup> Groups { get; private set; }
    }
}
