/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the IconSets interface, with only
 * the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for the icon sets of a workbook.
    /// </summary>
    public interface IconSets
    {
        int Count { get; }
        object this[object Index] { get; }
    }
}
