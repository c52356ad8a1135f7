/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the PivotCache interface, with only
 * the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for the cache behind pivot tables.
    /// </summary>
    public interface PivotCache
    {
        bool RefreshOnFileOpen { get; set; }
        int Index { get; }
        bool IsConnected { get; }
        bool OLAP { get; }
        bool MaintainConnection { get; set; }
        WorkbookConnection WorkbookConnection { get; }
        object ADOConnection { get; }
        object CommandText { get; set; }
        XlCmdType CommandType { get; set; }
        object Connection { get; set; }
        void MakeConnection();
        PivotTable CreatePivotTable(object TableDestination, [Optional] object TableName, [Optional] object ReadData, [Optional] object DefaultVersion);
    }
}
