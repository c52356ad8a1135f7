/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the IconCriteria interface, with
 * only the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for the criteria of an icon-set condition.
    /// </summary>
    public interface IconCriteria : IEnumerable
    {
        IconCriterion this[object Index] { get; }
    }
}
