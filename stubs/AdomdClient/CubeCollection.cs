/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient): the cubes of a connection's cube file, found by
 * position or by name.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>
    /// A read-only list of cubes, also found by name (ignoring case).
    /// </summary>
    public sealed class CubeCollection : ReadOnlyCollection<CubeDef>
    {
        /// <summary>
        /// Wraps the given items.
        /// </summary>
        internal CubeCollection(IList<CubeDef> items)
            : base(items)
        {
        }

        /// <summary>
        /// Returns the item with the given name; throws when there is none.
        /// </summary>
        public CubeDef this[string index]
        {
            get
            {
                CubeDef item = Find(index);
                if (item == null)
                {
                    throw new ArgumentException("The collection holds no item named '" + index + "'.", "index");
                }

                return item;
            }
        }

        /// <summary>
        /// Returns the item with the given name, or null when there is none.
        /// </summary>
        public CubeDef Find(string index)
        {
            return this.FirstOrDefault(item => string.Equals(item.Name, index, StringComparison.OrdinalIgnoreCase));
        }
    }
}
