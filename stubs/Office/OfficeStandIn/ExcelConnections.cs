/*
 * Stand-in for Excel interop: the connections of an in-memory workbook. Add makes an OLE DB
 * connection from a connection string, a command text and a command type.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// The connections of a workbook.
    /// </summary>
    public class ExcelConnections : Connections
    {
        private readonly List<ExcelWorkbookConnection> _connections = new List<ExcelWorkbookConnection>();

        public int Count
        {
            get { return _connections.Count; }
        }

        public ExcelWorkbookConnection Add(string Name, string Description, object ConnectionString, object CommandText, object lCmdtype = null)
        {
            ExcelWorkbookConnection connection = new ExcelWorkbookConnection(Name)
            {
                Description = Description,
                Connection = ConnectionString,
                CommandText = CommandText
            };
            connection.CommandType = Arguments.IsMissing(lCmdtype) ? XlCmdType.xlCmdDefault : (XlCmdType)Arguments.ToInt(lCmdtype, 0);
            _connections.Add(connection);
            return connection;
        }

        public IEnumerator GetEnumerator()
        {
            return _connections.ToArray().GetEnumerator();
        }
    }
}
