/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient): the positions of an axis.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// A read-only list of positions.
    /// </summary>
    public sealed class PositionCollection : ReadOnlyCollection<Position>
    {
        /// <summary>
        /// Wraps the given items.
        /// </summary>
        internal PositionCollection(IList<Position> items)
            : base(items)
        {
        }
    }
}
