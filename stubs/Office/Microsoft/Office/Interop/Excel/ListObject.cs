/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the ListObject interface, with only
 * the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for a table on a sheet.
    /// </summary>
    public interface ListObject
    {
        void Refresh();
    }
}
