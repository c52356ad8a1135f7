/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the CalculatedMember interface,
 * with only the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for a calculated member or set of a pivot table.
    /// </summary>
    public interface CalculatedMember
    {
        void Delete();
        string Formula { get; }
        string Name { get; }
        XlCalculatedMemberType Type { get; }
    }
}
