/*
 * Stand-in for the add-in runtime's ribbon collection base class. The runtime registers each ribbon
 * it loads here (one add-in per process in this stand-in, as each add-in has its own domain under
 * Office) and unregisters it when the add-in shuts down; the lookups search that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// Base of an add-in's generated ribbon collection.
    /// </summary>
    public abstract class RibbonCollectionBase
    {
        /// <summary>
        /// The ribbons that the runtime has loaded and not yet unloaded, in load order.
        /// </summary>
        internal static readonly List<IRibbonExtension> LoadedRibbons = new List<IRibbonExtension>();

        /// <summary>
        /// Returns the loaded ribbon of type T, or the default of T when none is loaded.
        /// </summary>
        protected T GetRibbon<T>() where T : IRibbonExtension
        {
            lock (LoadedRibbons)
            {
                return LoadedRibbons.OfType<T>().FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns the loaded ribbon that is an instance of ribbonType, or null.
        /// </summary>
        protected IRibbonExtension GetRibbon(Type ribbonType)
        {
            lock (LoadedRibbons)
            {
                return LoadedRibbons.FirstOrDefault(ribbonType.IsInstanceOfType);
            }
        }

        /// <summary>
        /// The stand-in host has a single window, so every loaded ribbon of the type belongs to any
        /// context asked for.
        /// </summary>
        protected IList<IRibbonExtension> GetRibbonContextCollection(object context, Type ribbonType)
        {
            lock (LoadedRibbons)
            {
                return LoadedRibbons.Where(ribbonType.IsInstanceOfType).ToList();
            }
        }
    }
}
