/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient): the axes of a cell set.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// A read-only list of axes.
    /// </summary>
    public sealed class AxisCollection : ReadOnlyCollection<Axis>
    {
        /// <summary>
        /// Wraps the given items.
        /// </summary>
        internal AxisCollection(IList<Axis> items)
            : base(items)
        {
        }
    }
}
