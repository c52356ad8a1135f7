/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient): the restrictions of a schema
 * rowset request.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// A list of schema rowset restrictions.
    /// </summary>
    public sealed class AdomdRestrictionCollection : Collection<AdomdRestriction>
    {
    }
}
