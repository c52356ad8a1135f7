/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the IconCriterion interface, with
 * only the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for one criterion of an icon-set condition.
    /// </summary>
    public interface IconCriterion
    {
        int Operator { get; set; }
        XlConditionValueTypes Type { get; set; }
        object Value { get; set; }
    }
}
