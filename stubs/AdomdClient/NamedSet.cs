/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient): a named set of a cube, built
 * from a set element of the cube file.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    using System.Xml.Linq;

    /// <summary>
    /// A named set defined on the server.
    /// </summary>
    public sealed class NamedSet
    {
        /// <summary>
        /// Builds a named set from its element.
        /// </summary>
        internal NamedSet(XElement element)
        {
            Element = element;
            Name = CubeXml.Attr(element, "name", null);
        }

        /// <summary>
        /// The set's name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The element the set's other columns are read from.
        /// </summary>
        internal XElement Element { get; private set; }
    }
}
