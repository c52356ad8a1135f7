/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the WorkbookConnection interface,
 * with only the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for a workbook connection.
    /// </summary>
    public interface WorkbookConnection
    {
        string Description { get; set; }
        string Name { get; set; }
        OLEDBConnection OLEDBConnection { get; }
        void Refresh();
    }
}
