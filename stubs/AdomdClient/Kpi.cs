/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient): a key performance indicator of
 * a cube, built from a kpi element of the cube file.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    using System.Xml.Linq;

    /// <summary>
    /// A key performance indicator.
    /// </summary>
    public sealed class Kpi
    {
        /// <summary>
        /// Builds a KPI from its element, inside a measure group or directly in the cube.
        /// </summary>
        internal Kpi(XElement element, string measureGroup)
        {
            Element = element;
            Name = CubeXml.Attr(element, "name", null);
            MeasureGroup = measureGroup;
        }

        /// <summary>
        /// The KPI's name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The name of the KPI's measure group, empty when it has none.
        /// </summary>
        internal string MeasureGroup { get; private set; }

        /// <summary>
        /// The element the KPI's other columns are read from.
        /// </summary>
        internal XElement Element { get; private set; }
    }
}
