/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the CubeFields interface, with only
 * the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for the cube fields of a pivot table.
    /// </summary>
    public interface CubeFields : IEnumerable
    {
        CubeField this[object Index] { get; }
        int Count { get; }
        CubeField AddSet(string Name, string Caption);
    }
}
