/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient): a measure of a cube, built from
 * a measure element of the cube file or from a CREATE MEASURE statement of its script.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    using System.Xml.Linq;

    /// <summary>
    /// A measure of a cube.
    /// </summary>
    public sealed class Measure
    {
        /// <summary>
        /// Builds a measure from its element in a measure group.
        /// </summary>
        internal Measure(XElement element, string measureGroup)
        {
            Name = CubeXml.Attr(element, "name", null);
            UniqueName = "[Measures]." + CubeXml.Bracket(Name);
            Caption = CubeXml.Attr(element, "caption", Name);
            Description = CubeXml.Attr(element, "description", string.Empty);
            DisplayFolder = CubeXml.Attr(element, "folder", string.Empty);
            Expression = CubeXml.Attr(element, "expression", string.Empty);
            MeasureGroup = measureGroup;
            FormatString = CubeXml.Attr(element, "format", string.Empty);
            Units = CubeXml.Attr(element, "units", string.Empty);
            DataType = CubeXml.Int(element, "dataType", 5);
            Aggregator = CubeXml.Int(element, "aggregator", Expression.Length > 0 ? 127 : 1);
            Precision = CubeXml.Int(element, "precision", 16);
            Scale = CubeXml.Int(element, "scale", 0);
            Visible = CubeXml.Bool(element, "visible", true);
        }

        /// <summary>
        /// Builds a calculated measure that the cube's script creates in a measure group.
        /// </summary>
        internal Measure(string name, string measureGroup, string expression)
        {
            Name = name;
            UniqueName = "[Measures]." + CubeXml.Bracket(Name);
            Caption = name;
            Description = string.Empty;
            DisplayFolder = string.Empty;
            Expression = expression;
            MeasureGroup = measureGroup;
            FormatString = string.Empty;
            Units = string.Empty;
            DataType = 5;
            Aggregator = 127;
            Precision = 16;
            Visible = true;
        }

        /// <summary>
        /// The measure's name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The measure's unique name, [Measures].[name].
        /// </summary>
        public string UniqueName { get; private set; }

        /// <summary>
        /// The measure's caption.
        /// </summary>
        public string Caption { get; private set; }

        /// <summary>
        /// The measure's description.
        /// </summary>
        internal string Description { get; private set; }

        /// <summary>
        /// The display folder, empty when there is none.
        /// </summary>
        internal string DisplayFolder { get; private set; }

        /// <summary>
        /// The expression of a calculated measure, empty for a stored one.
        /// </summary>
        internal string Expression { get; private set; }

        /// <summary>
        /// The name of the measure group holding the measure.
        /// </summary>
        internal string MeasureGroup { get; private set; }

        /// <summary>
        /// The default format string.
        /// </summary>
        internal string FormatString { get; private set; }

        /// <summary>
        /// The measure's units.
        /// </summary>
        internal string Units { get; private set; }

        /// <summary>
        /// The OLE DB type number of the values.
        /// </summary>
        internal int DataType { get; private set; }

        /// <summary>
        /// The MDMEASURE_AGGR number of the aggregation.
        /// </summary>
        internal int Aggregator { get; private set; }

        /// <summary>
        /// The numeric precision.
        /// </summary>
        internal int Precision { get; private set; }

        /// <summary>
        /// The numeric scale.
        /// </summary>
        internal int Scale { get; private set; }

        /// <summary>
        /// Whether the measure is visible.
        /// </summary>
        internal bool Visible { get; private set; }
    }
}
