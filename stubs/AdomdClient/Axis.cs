/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient): an axis of a cell set.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    /// <summary>
    /// An axis of a cell set.
    /// </summary>
    public sealed class Axis
    {
        /// <summary>
        /// Creates the axis of the given name holding the positions.
        /// </summary>
        internal Axis(string name, PositionCollection positions)
        {
            Name = name;
            Positions = positions;
        }

        /// <summary>
        /// The axis's name, Axis0, Axis1 and so on.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The positions on the axis.
        /// </summary>
        public PositionCollection Positions { get; private set; }
    }
}
