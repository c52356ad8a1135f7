/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient): a command on a connection. It
 * evaluates no MDX: it answers with what the cube file lists for its statement (matched
 * whitespace-normalised, ignoring case): a cell set, the same as an XML reader over the XML for
 * Analysis multidimensional format, or the tabular rows for an adapter.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    using System;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// A statement to run on a connection.
    /// </summary>
    public sealed class AdomdCommand : IDisposable
    {
        /// <summary>
        /// The namespace of the XML for Analysis multidimensional format.
        /// </summary>
        private static readonly XNamespace Mddataset = "urn:schemas-microsoft-com:xml-analysis:mddataset";

        /// <summary>
        /// Creates a command with the statement and no connection.
        /// </summary>
        public AdomdCommand(string commandText)
            : this(commandText, null)
        {
        }

        /// <summary>
        /// Creates a command with the statement on the connection.
        /// </summary>
        public AdomdCommand(string commandText, AdomdConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        /// <summary>
        /// The statement.
        /// </summary>
        public string CommandText { get; set; }

        /// <summary>
        /// The connection the statement runs on.
        /// </summary>
        public AdomdConnection Connection { get; set; }

        /// <summary>
        /// Releases the command; it holds nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Runs the statement and returns its cell set.
        /// </summary>
        public CellSet ExecuteCellSet()
        {
            CubeDef cube;
            XElement statement = FindStatement(out cube);
            return new CellSet(statement, uniqueName =>
                (cube != null ? cube.FindMember(uniqueName) : null) ??
                Connection.Cubes.Select(candidate => candidate.FindMember(uniqueName)).FirstOrDefault(member => member != null));
        }

        /// <summary>
        /// Runs the statement and returns its cell set as XML for Analysis (root, Axes, Axis with
        /// Tuples of Member elements, CellData), read without white space.
        /// </summary>
        public XmlReader ExecuteXmlReader()
        {
            CellSet cellSet = ExecuteCellSet();
            var root = new XElement(Mddataset + "root",
                new XElement(Mddataset + "Axes", cellSet.Axes.Select(axis =>
                    new XElement(Mddataset + "Axis", new XAttribute("name", axis.Name),
                        new XElement(Mddataset + "Tuples", axis.Positions.Select(position =>
                            new XElement(Mddataset + "Tuple", position.Members.Select(MemberXml))))))),
                new XElement(Mddataset + "CellData", cellSet.Cells.Select((cell, ordinal) => cell.Value == null ? null :
                    new XElement(Mddataset + "Cell", new XAttribute("CellOrdinal", ordinal),
                        new XElement(Mddataset + "Value", Convert.ToString(cell.Value, CultureInfo.InvariantCulture))))));
            return XmlReader.Create(new StringReader(root.ToString(SaveOptions.DisableFormatting)), new XmlReaderSettings { IgnoreWhitespace = true });
        }

        /// <summary>
        /// Runs the statement and returns its tabular rows: a column for each column element (its
        /// type a .NET type name, string by default) and a row for each row element, whose v
        /// elements give the values in column order (an empty one gives DBNull).
        /// </summary>
        internal DataTable ExecuteTable()
        {
            CubeDef cube;
            XElement statement = FindStatement(out cube);
            var table = new DataTable();
            table.Locale = CultureInfo.InvariantCulture;
            foreach (XElement column in statement.Elements("column"))
            {
                table.Columns.Add(CubeXml.Attr(column, "name", null), Type.GetType(CubeXml.Attr(column, "type", "System.String"), true));
            }

            foreach (XElement row in statement.Elements("row"))
            {
                table.Rows.Add(row.Elements("v").Select((value, index) => value.IsEmpty ? DBNull.Value :
                    Convert.ChangeType(value.Value, table.Columns[index].DataType, CultureInfo.InvariantCulture)).ToArray());
            }

            return table;
        }

        /// <summary>
        /// Writes a member of a tuple with its name, caption, level and the dimension properties
        /// the add-in asks for; PARENT_UNIQUE_NAME is left out at the top.
        /// </summary>
        private static XElement MemberXml(Member member)
        {
            Level level = member.ParentLevel;
            return new XElement(Mddataset + "Member",
                new XAttribute("Hierarchy", level == null ? string.Empty : level.ParentHierarchy.UniqueName),
                new XElement(Mddataset + "UName", member.UniqueName),
                new XElement(Mddataset + "Caption", member.Caption),
                new XElement(Mddataset + "LName", level == null ? string.Empty : level.UniqueName),
                new XElement(Mddataset + "LNum", member.LevelDepth),
                member.Parent == null ? null : new XElement(Mddataset + "PARENT_UNIQUE_NAME", member.Parent.UniqueName),
                new XElement(Mddataset + "CHILDREN_CARDINALITY", member.ChildCount),
                new XElement(Mddataset + "LEVEL_UNIQUE_NAME", level == null ? string.Empty : level.UniqueName));
        }

        /// <summary>
        /// Finds the statement element for the command text; throws when there is no open
        /// connection or the file lists no such statement.
        /// </summary>
        private XElement FindStatement(out CubeDef cube)
        {
            if (Connection == null)
            {
                throw new InvalidOperationException("The command has no connection.");
            }

            return Connection.FindStatement(CommandText, out cube);
        }
    }
}
