/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient): one restriction of a schema
 * rowset request, a column name and the value asked for.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    /// <summary>
    /// A restriction on a schema rowset.
    /// </summary>
    public sealed class AdomdRestriction
    {
        /// <summary>
        /// Creates a restriction of the named column to the value.
        /// </summary>
        public AdomdRestriction(string name, object value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// The restricted column.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The value asked for.
        /// </summary>
        public object Value { get; private set; }
    }
}
