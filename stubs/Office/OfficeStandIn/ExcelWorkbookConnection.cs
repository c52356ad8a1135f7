/*
 * Stand-in for Excel interop: a workbook connection of the in-memory Excel, which is also its own
 * OLE DB connection part. It holds the connection string and command; Refresh counts the times it
 * was refreshed, since there is no data source to query.
 */
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// An OLE DB workbook connection.
    /// </summary>
    public class ExcelWorkbookConnection : WorkbookConnection, OLEDBConnection
    {
        public ExcelWorkbookConnection(string name)
        {
            Name = name;
        }

        public string Description { get; set; }

        public string Name { get; set; }

        public OLEDBConnection OLEDBConnection
        {
            get { return this; }
        }

        public object CommandText { get; set; }

        public XlCmdType CommandType { get; set; }

        public bool RetrieveInOfficeUILang { get; set; }

        /// <summary>
        /// The connection string, such as "OLEDB;Provider=MSOLAP;Data Source=...".
        /// </summary>
        public object Connection { get; set; }

        public int RefreshCount { get; private set; }

        public void Refresh()
        {
            RefreshCount++;
        }
    }
}
