/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient): the key performance indicators
 * of a cube.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// A read-only list of key performance indicators.
    /// </summary>
    public sealed class KpiCollection : ReadOnlyCollection<Kpi>
    {
        /// <summary>
        /// Wraps the given items.
        /// </summary>
        internal KpiCollection(IList<Kpi> items)
            : base(items)
        {
        }
    }
}
