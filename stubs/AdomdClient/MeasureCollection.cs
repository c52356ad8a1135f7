/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient): the measures of a cube.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// A read-only list of measures.
    /// </summary>
    public sealed class MeasureCollection : ReadOnlyCollection<Measure>
    {
        /// <summary>
        /// Wraps the given items.
        /// </summary>
        internal MeasureCollection(IList<Measure> items)
            : base(items)
        {
        }
    }
}
