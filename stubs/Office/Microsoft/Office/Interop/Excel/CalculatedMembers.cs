/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the CalculatedMembers interface,
 * with only the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for the calculated members of a pivot table.
    /// </summary>
    public interface CalculatedMembers : IEnumerable
    {
        int Count { get; }
        Application Application { get; }
        CalculatedMember this[object Index] { get; }
        CalculatedMember Add(string Name, string Formula, [Optional] object SolveOrder, [Optional] object Type);
    }
}
