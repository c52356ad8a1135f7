/*
 * Stand-in for AMO, Analysis Management Objects (Microsoft.AnalysisServices): a cube of the
 * cube file, with its MDX script.
 */
namespace Microsoft.AnalysisServices
{
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// A cube on the server.
    /// </summary>
    public sealed class Cube
    {
        /// <summary>
        /// Builds the cube and its script from its element.
        /// </summary>
        internal Cube(Database database, XElement element)
        {
            Parent = database;
            Name = (string)element.Attribute("name");
            XElement script = element.Element("script");
            DefaultMdxScript = new MdxScript(this, script == null ? Enumerable.Empty<string>() : script.Elements("command").Select(command => command.Value));
        }

        /// <summary>
        /// The cube's name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The cube's MDX script.
        /// </summary>
        public MdxScript DefaultMdxScript { get; private set; }

        /// <summary>
        /// The database holding the cube.
        /// </summary>
        internal Database Parent { get; private set; }
    }
}
