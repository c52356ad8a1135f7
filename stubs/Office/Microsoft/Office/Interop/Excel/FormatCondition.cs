/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the FormatCondition interface, with
 * only the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for a conditional format.
    /// </summary>
    public interface FormatCondition
    {
        void SetFirstPriority();
    }
}
