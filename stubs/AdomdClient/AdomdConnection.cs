/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient) and the Analysis Services
 * server behind it: the connection. The real package does not run under Mono and no server can
 * be had, so the connection serves the cube file that its connection string names as Data Source
 * (Initial Catalog, when given, must name the file's database). Metadata, members and schema
 * rowsets are computed from that file, read again whenever it changes; no MDX is evaluated: a
 * command is answered with the rows that the file lists for its statement.
 *
 * The cube file (one database; every name attribute required, the others optional):
 *
 *   <database name="Sales DB">
 *     <cube name="Sales" caption="" description="" lastProcessed="2024-01-31" lastUpdated="2024-01-31">
 *       <dimension name="Product" type="Product" caption="" description="" visible="true" writeEnabled="false">
 *         <!-- no level elements: an attribute hierarchy with one level named after it -->
 *         <hierarchy name="Category" caption="" folder="" description="" visible="true" default="uname" all="All">
 *           <member name="Bikes" key="1" caption=""/>
 *         </hierarchy>
 *         <!-- level elements: a user hierarchy; members nest one element a level -->
 *         <hierarchy name="Categories" origin="user|attribute|parentchild">
 *           <level name="Category" type="Regular" attribute="Category" visible="true"/>
 *           <level name="Subcategory"/>
 *           <member name="Bikes" key="1"><member name="Road Bikes"/></member>
 *         </hierarchy>
 *       </dimension>
 *       <measureGroup name="Internet Sales" caption="" description="" dimensions="Product,Date">
 *         <measure name="Sales Amount" caption="" folder="" description="" expression="" format="Currency"
 *                  dataType="5" aggregator="1" units="" precision="16" scale="0" visible="true"/>
 *         <kpi name="Revenue" caption="" description="" folder="" value="[Measures].[Sales Amount]"
 *              goal="" status="" trend="" statusGraphic="" trendGraphic="" weight=""/>
 *       </measureGroup>
 *       <set name="Top Products" caption="" folder="" description="" expression="{...}"/>
 *       <script><command>CALCULATE;</command></script>
 *       <statement>
 *         <mdx>SELECT ... FROM [Sales]</mdx>
 *         <axis><p><m>[Measures].[Sales Amount]</m></p></axis>
 *         <axis><p><m>[Product].[Category].&amp;[1]</m></p></axis>
 *         <cell>1250.5</cell>
 *         <column name="[$Product].[Category]" type="System.String"/>
 *         <row><v>Bikes</v></row>
 *       </statement>
 *     </cube>
 *   </database>
 *
 * Unique names: dimension [D], hierarchy [D].[H], level [D].[H].[L], the All level [D].[H].[(All)]
 * and All member [D].[H].[All]; a member is [D].[H].&[key] in an attribute hierarchy and
 * [D].[H].[L].&[key] in a user hierarchy (key defaults to the name). The [Measures] dimension
 * holds every measure. Dimension and level types are the enum names; dataType is the OLE DB type
 * number (5 double) and aggregator the MDMEASURE_AGGR number (1 sum, 127 calculated). Statements
 * may stand in any cube; their MDX is matched whitespace-normalised and ignoring case. Axes and
 * cells answer cell sets and XML readers (cells in ordinal order, numbers read as double, an empty
 * cell as null); columns and rows answer data adapters. "CREATE MEASURE [cube].'table'[name]=expr;"
 * statements in the script (which the AMO stand-in writes) add measures of group "table". */
namespace Microsoft.AnalysisServices.AdomdClient
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// A connection to the cube file named by the connection string.
    /// </summary>
    public sealed class AdomdConnection : IDisposable
    {
        /// <summary>
        /// The text of the cube file as last read, to notice changes.
        /// </summary>
        private string _fileText;

        /// <summary>
        /// The database element of the cube file as last read.
        /// </summary>
        private XElement _database;

        /// <summary>
        /// The cubes built from the file as last read.
        /// </summary>
        private CubeCollection _cubes;

        /// <summary>
        /// Creates a closed connection with the given connection string.
        /// </summary>
        public AdomdConnection(string connectionString)
        {
            ConnectionString = connectionString;
            State = ConnectionState.Closed;
        }

        /// <summary>
        /// The connection string; Data Source names the cube file.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Whether the connection is open.
        /// </summary>
        public ConnectionState State { get; private set; }

        /// <summary>
        /// The name of the database, from Initial Catalog or else from the cube file.
        /// </summary>
        public string Database
        {
            get
            {
                string catalog = Catalog;
                if (catalog == null && State == ConnectionState.Open)
                {
                    catalog = CubeXml.Attr(Read(), "name", null);
                }

                return catalog;
            }
        }

        /// <summary>
        /// The cubes of the database.
        /// </summary>
        public CubeCollection Cubes
        {
            get
            {
                Read();
                return _cubes;
            }
        }

        /// <summary>
        /// The Initial Catalog (or Catalog) of the connection string, or null.
        /// </summary>
        private string Catalog
        {
            get
            {
                Dictionary<string, string> values = CubeXml.ParseConnectionString(ConnectionString);
                string catalog;
                return values.TryGetValue("Initial Catalog", out catalog) || values.TryGetValue("Catalog", out catalog) ? catalog : null;
            }
        }

        /// <summary>
        /// Opens the connection by reading the cube file. Throws when the connection string names
        /// no file, the file is missing, or it holds another database than Initial Catalog.
        /// </summary>
        public void Open()
        {
            State = ConnectionState.Open;
            try
            {
                XElement database = Read();
                string catalog = Catalog;
                if (catalog != null && !string.Equals(catalog, CubeXml.Attr(database, "name", null), StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException("The cube file holds no database named '" + catalog + "'.");
                }
            }
            catch
            {
                State = ConnectionState.Closed;
                throw;
            }
        }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        public void Close()
        {
            State = ConnectionState.Closed;
        }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Creates a command on this connection.
        /// </summary>
        public AdomdCommand CreateCommand()
        {
            return new AdomdCommand(null, this);
        }

        /// <summary>
        /// Returns the named schema rowset (MDSCHEMA_DIMENSIONS, _HIERARCHIES, _LEVELS, _MEASURES,
        /// _MEASUREGROUPS, _MEASUREGROUP_DIMENSIONS, _KPIS, _SETS or _MEMBERS) as the one table of
        /// a data set, narrowed by the restrictions.
        /// </summary>
        public DataSet GetSchemaDataSet(string schemaName, AdomdRestrictionCollection restrictions)
        {
            var dataSet = new DataSet();
            dataSet.Tables.Add(SchemaRowsets.Build(Cubes, CubeXml.Attr(_database, "name", null), schemaName, restrictions));
            return dataSet;
        }

        /// <summary>
        /// Returns the statement element whose MDX matches the text, whitespace-normalised and
        /// ignoring case, with the cube that holds it. Throws when the file lists no such
        /// statement.
        /// </summary>
        internal XElement FindStatement(string text, out CubeDef cube)
        {
            string normalized = CubeXml.Normalize(text);
            XElement statement = Read().Descendants("statement").FirstOrDefault(element =>
                string.Equals(CubeXml.Normalize((string)element.Element("mdx")), normalized, StringComparison.OrdinalIgnoreCase));
            if (statement == null)
            {
                throw new InvalidOperationException("The cube file lists no rows for the statement: " + normalized);
            }

            cube = _cubes.FirstOrDefault(candidate => candidate.Element == statement.Parent);
            return statement;
        }

        /// <summary>
        /// Reads the cube file again when its text has changed and returns its database element.
        /// Throws when the connection is not open.
        /// </summary>
        private XElement Read()
        {
            if (State != ConnectionState.Open)
            {
                throw new InvalidOperationException("The connection is not open.");
            }

            string path;
            if (!CubeXml.ParseConnectionString(ConnectionString).TryGetValue("Data Source", out path))
            {
                throw new InvalidOperationException("The connection string names no Data Source.");
            }

            string text = File.ReadAllText(path);
            if (text != _fileText)
            {
                XElement database = XElement.Parse(text);
                _cubes = new CubeCollection(database.Elements("cube").Select(cube => new CubeDef(this, cube)).ToList());
                _database = database;
                _fileText = text;
            }

            return _database;
        }
    }
}
