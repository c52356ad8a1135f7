/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient): a named property of a
 * metadata object.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    /// <summary>
    /// A named property value.
    /// </summary>
    public sealed class Property
    {
        /// <summary>
        /// Creates a property.
        /// </summary>
        internal Property(string name, object value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// The property's name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The property's value.
        /// </summary>
        public object Value { get; private set; }
    }
}
