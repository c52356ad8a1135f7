/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the IconSet interface, with only
 * the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for an icon set.
    /// </summary>
    public interface IconSet
    {
    }
}
