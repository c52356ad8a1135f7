/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient): the named sets of a cube, found by
 * position or by name.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>
    /// A read-only list of named sets, also found by name (ignoring case).
    /// </summary>
    public sealed class NamedSetCollection : ReadOnlyCollection<NamedSet>
    {
        /// <summary>
        /// Wraps the given items.
        /// </summary>
        internal NamedSetCollection(IList<NamedSet> items)
            : base(items)
        {
        }

        /// <summary>
        /// Returns the item with the given name; throws when there is none.
        /// </summary>
        public NamedSet this[string index]
        {
            get
            {
                NamedSet item = Find(index);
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
        public NamedSet Find(string index)
        {
            return this.FirstOrDefault(item => string.Equals(item.Name, index, StringComparison.OrdinalIgnoreCase));
        }
    }
}
