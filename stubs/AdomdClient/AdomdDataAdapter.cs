/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient): fills a data set with the
 * tabular answer to a command (a DRILLTHROUGH statement, say): the columns and rows that the
 * cube file lists for its statement.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    using System.Data;

    /// <summary>
    /// Fills data sets from a command.
    /// </summary>
    public sealed class AdomdDataAdapter
    {
        /// <summary>
        /// Creates an adapter running the command.
        /// </summary>
        public AdomdDataAdapter(AdomdCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        /// <summary>
        /// The command whose rows fill the data set.
        /// </summary>
        public AdomdCommand SelectCommand { get; set; }

        /// <summary>
        /// Adds the command's rows to the data set as a table named Table and returns their
        /// number.
        /// </summary>
        public int Fill(DataSet dataSet)
        {
            DataTable table = SelectCommand.ExecuteTable();
            table.TableName = "Table";
            dataSet.Tables.Add(table);
            return table.Rows.Count;
        }
    }
}
