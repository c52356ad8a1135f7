/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient): the members of a level or of a position on an axis.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// A read-only list of members.
    /// </summary>
    public sealed class MemberCollection : ReadOnlyCollection<Member>
    {
        /// <summary>
        /// Wraps the given items.
        /// </summary>
        internal MemberCollection(IList<Member> items)
            : base(items)
        {
        }
    }
}
