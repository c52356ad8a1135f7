/*
 * Stand-in for the add-in runtime's ribbon base class: it keeps the factory its controls come
 * from and its tabs, and raises Load when the runtime loads the ribbon.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// Base of an add-in's ribbon class.
    /// </summary>
    public class RibbonBase : Component, IRibbonExtension
    {
        public RibbonBase(RibbonFactory factory)
        {
            Factory = factory;
            Tabs = new List<RibbonTab>();
        }

        /// <summary>
        /// Creates the ribbon's controls.
        /// </summary>
        public RibbonFactory Factory { get; private set; }

        /// <summary>
        /// The tabs the ribbon adds.
        /// </summary>
        public IList<RibbonTab> Tabs { get; private set; }

        /// <summary>
        /// Raised once the runtime has loaded the ribbon.
        /// </summary>
        public event RibbonUIEventHandler Load;

        /// <summary>
        /// Called by the runtime when it loads the ribbon.
        /// </summary>
        internal void OnLoad()
        {
            RibbonUIEventHandler handler = Load;
            if (handler != null)
            {
                handler(this, new RibbonUIEventArgs());
            }
        }
    }
}
