/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient): the named sets of a cube.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// A read-only list of named sets.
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
    }
}
