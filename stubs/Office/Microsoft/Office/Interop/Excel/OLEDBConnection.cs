/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the OLEDBConnection interface, with
 * only the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for the OLE DB part of a workbook connection.
    /// </summary>
    public interface OLEDBConnection
    {
        object CommandText { get; set; }
        XlCmdType CommandType { get; set; }
        bool RetrieveInOfficeUILang { get; set; }
        object Connection { get; set; }
    }
}
