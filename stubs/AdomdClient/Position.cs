/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient): a position on an axis of a
 * cell set, one tuple of members.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    /// <summary>
    /// A position on an axis.
    /// </summary>
    public sealed class Position
    {
        /// <summary>
        /// Creates the position of the given ordinal holding the members.
        /// </summary>
        internal Position(int ordinal, MemberCollection members)
        {
            Ordinal = ordinal;
            Members = members;
        }

        /// <summary>
        /// The position's zero-based place on its axis.
        /// </summary>
        public int Ordinal { get; private set; }

        /// <summary>
        /// The members of the position's tuple.
        /// </summary>
        public MemberCollection Members { get; private set; }
    }
}
