/*
 * Stand-in for Excel interop: a pivot cache of the in-memory Excel. Its connection, command text
 * and command type are those of its workbook connection; it is OLAP when the command is a cube.
 * MakeConnection marks it connected. Its ADO connection carries the workbook connection's
 * OLE DB string without the "OLEDB;" prefix. It creates pivot tables on a destination range.
 */
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// The cache behind pivot tables.
    /// </summary>
    public class ExcelPivotCache : PivotCache
    {
        private readonly ExcelWorkbook _workbook;
        private readonly ExcelPivotCaches _caches;
        private readonly ExcelWorkbookConnection _connection;

        public ExcelPivotCache(ExcelWorkbook workbook, ExcelPivotCaches caches, ExcelWorkbookConnection connection, XlPivotTableSourceType sourceType)
        {
            _workbook = workbook;
            _caches = caches;
            _connection = connection;
            SourceType = sourceType;
        }

        public XlPivotTableSourceType SourceType { get; private set; }

        public bool RefreshOnFileOpen { get; set; }

        public int Index
        {
            get { return _caches.IndexOf(this); }
        }

        public bool IsConnected { get; private set; }

        public bool OLAP
        {
            get { return _connection.CommandType == XlCmdType.xlCmdCube; }
        }

        public bool MaintainConnection { get; set; }

        public WorkbookConnection WorkbookConnection
        {
            get { return _connection; }
        }

        /// <summary>
        /// The ADO connection over the workbook connection's OLE DB string.
        /// </summary>
        public object ADOConnection
        {
            get
            {
                string text = System.Convert.ToString(_connection.Connection);
                return new ADODB.Connection { ConnectionString = text.StartsWith("OLEDB;") ? text.Substring(6) : text };
            }
        }

        public object CommandText
        {
            get { return _connection.CommandText; }
            set { _connection.CommandText = value; }
        }

        public XlCmdType CommandType
        {
            get { return _connection.CommandType; }
            set { _connection.CommandType = value; }
        }

        public object Connection
        {
            get { return _connection.Connection; }
            set { _connection.Connection = value; }
        }

        public void MakeConnection()
        {
            IsConnected = true;
        }

        /// <summary>
        /// Creates a pivot table whose top-left cell is the destination; the name defaults to
        /// PivotTable1, PivotTable2, ...
        /// </summary>
        public PivotTable CreatePivotTable(object TableDestination, object TableName, object ReadData, object DefaultVersion)
        {
            ExcelRange destination = TableDestination as ExcelRange;
            if (destination == null) throw Arguments.Error("The destination must be a range.");
            XlPivotTableVersionList version = Arguments.IsMissing(DefaultVersion) ? XlPivotTableVersionList.xlPivotTableVersion12 : (XlPivotTableVersionList)Arguments.ToInt(DefaultVersion, 0);
            return destination.Sheet.PivotTableList.Create(this, destination, Arguments.ToText(TableName), version);
        }
    }
}
