/*
 * Stand-in for the add-in runtime's read-only ribbon collection interface: the two lookups that
 * an add-in's generated ribbon collection implements.
 */
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// Looks up the ribbons that the runtime loaded for an add-in.
    /// </summary>
    public interface RibbonReadOnlyCollection
    {
        /// <summary>
        /// Returns the loaded ribbon of the given type, or null when none is loaded.
        /// </summary>
        IRibbonExtension GetRibbon(Type ribbonType);

        /// <summary>
        /// Returns the loaded ribbons of the given type that belong to the given window.
        /// </summary>
        IList<IRibbonExtension> GetRibbonContextCollection(object context, Type ribbonType);
    }
}
