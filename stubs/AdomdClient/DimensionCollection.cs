/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient): the dimensions of a cube, found by
 * position or by name.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>
    /// A read-only list of dimensions, also found by name (ignoring case).
    /// </summary>
    public sealed class DimensionCollection : ReadOnlyCollection<Dimension>
    {
        /// <summary>
        /// Wraps the given items.
        /// </summary>
        internal DimensionCollection(IList<Dimension> items)
            : base(items)
        {
        }

        /// <summary>
        /// Returns the item with the given name; throws when there is none.
        /// </summary>
        public Dimension this[string index]
        {
            get
            {
                Dimension item = Find(index);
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
        public Dimension Find(string index)
        {
            return this.FirstOrDefault(item => string.Equals(item.Name, index, StringComparison.OrdinalIgnoreCase));
        }
    }
}
