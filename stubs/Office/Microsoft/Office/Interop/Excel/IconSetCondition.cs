/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the IconSetCondition interface,
 * with only the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for an icon-set conditional format.
    /// </summary>
    public interface IconSetCondition : FormatCondition
    {
        bool ReverseOrder { get; set; }
        bool ShowIconOnly { get; set; }
        IconCriteria IconCriteria { get; }
        object IconSet { get; set; }
    }
}
