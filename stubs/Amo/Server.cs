/*
 * Stand-in for AMO, Analysis Management Objects (Microsoft.AnalysisServices): the server. No
 * Analysis Services server can be had, so Connect opens the cube file that the connection string
 * names as Data Source, the same file the ADOMD.NET stand-in serves (its format is described in
 * stubs/AdomdClient/AdomdConnection.cs): a database element holding cube elements, each with its
 * MDX script as <script><command>text</command></script>.
 */
namespace Microsoft.AnalysisServices
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// A connection to the server holding the databases of a cube file.
    /// </summary>
    public sealed class Server
    {
        /// <summary>
        /// Whether Connect has succeeded.
        /// </summary>
        public bool Connected { get; private set; }

        /// <summary>
        /// The databases of the cube file.
        /// </summary>
        public DatabaseCollection Databases { get; private set; }

        /// <summary>
        /// The path of the cube file.
        /// </summary>
        internal string FilePath { get; private set; }

        /// <summary>
        /// Connects to the cube file named by Data Source in the connection string. Throws
        /// AmoException when there is none or it cannot be read.
        /// </summary>
        public void Connect(string connectionString)
        {
            string path = (connectionString ?? string.Empty).Split(';')
                .Select(part => part.Split(new[] { '=' }, 2))
                .Where(pair => pair.Length == 2 && string.Equals(pair[0].Trim(), "Data Source", StringComparison.OrdinalIgnoreCase))
                .Select(pair => pair[1].Trim().Trim('"', '\''))
                .LastOrDefault();
            if (path == null)
            {
                throw new AmoException("The connection string names no Data Source.");
            }

            try
            {
                FilePath = path;
                Databases = new DatabaseCollection(new[] { new Database(this, XElement.Load(path)) });
                Connected = true;
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is System.Xml.XmlException)
            {
                throw new AmoException("Cannot connect to " + path + ": " + exception.Message, exception);
            }
        }

        /// <summary>
        /// Ends the connection.
        /// </summary>
        public void Disconnect()
        {
            Connected = false;
        }
    }
}
