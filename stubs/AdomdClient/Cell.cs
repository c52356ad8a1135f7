/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient): one cell of a cell set, with
 * the value the cube file lists for it.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    /// <summary>
    /// A cell of a cell set.
    /// </summary>
    public sealed class Cell
    {
        /// <summary>
        /// Creates a cell holding the value.
        /// </summary>
        internal Cell(object value)
        {
            Value = value;
        }

        /// <summary>
        /// The cell's value, or null when it is empty.
        /// </summary>
        public object Value { get; private set; }
    }
}
