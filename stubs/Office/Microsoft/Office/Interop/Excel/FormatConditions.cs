/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the FormatConditions interface,
 * with only the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for the conditional formats of a range.
    /// </summary>
    public interface FormatConditions
    {
        IconSetCondition AddIconSetCondition();
        object Item(object Index);
    }
}
