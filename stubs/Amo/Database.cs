/*
 * Stand-in for AMO, Analysis Management Objects (Microsoft.AnalysisServices): a database of
 * the cube file, with its cubes.
 */
namespace Microsoft.AnalysisServices
{
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// A database on the server.
    /// </summary>
    public sealed class Database
    {
        /// <summary>
        /// Builds the database and its cubes from its element.
        /// </summary>
        internal Database(Server server, XElement element)
        {
            Parent = server;
            Name = (string)element.Attribute("name");
            Cubes = new CubeCollection(element.Elements("cube").Select(cube => new Cube(this, cube)).ToList());
        }

        /// <summary>
        /// The database's name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The database's cubes.
        /// </summary>
        public CubeCollection Cubes { get; private set; }

        /// <summary>
        /// The server holding the database.
        /// </summary>
        internal Server Parent { get; private set; }
    }
}
