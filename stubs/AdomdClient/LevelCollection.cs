/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient): the levels of a hierarchy, found by
 * position or by name.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>
    /// A read-only list of levels, also found by name (ignoring case).
    /// </summary>
    public sealed class LevelCollection : ReadOnlyCollection<Level>
    {
        /// <summary>
        /// Wraps the given items.
        /// </summary>
        internal LevelCollection(IList<Level> items)
            : base(items)
        {
        }

        /// <summary>
        /// Returns the item with the given name; throws when there is none.
        /// </summary>
        public Level this[string index]
        {
            get
            {
                Level item = Find(index);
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
        public Level Find(string index)
        {
            return this.FirstOrDefault(item => string.Equals(item.Name, index, StringComparison.OrdinalIgnoreCase));
        }
    }
}
