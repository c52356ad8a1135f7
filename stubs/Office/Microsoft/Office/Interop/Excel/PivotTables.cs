/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the PivotTables interface, with
 * only the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for the pivot tables of a sheet.
    /// </summary>
    public interface PivotTables : IEnumerable
    {
        PivotTable Add(PivotCache PivotCache, object TableDestination, [Optional] object TableName, [Optional] object ReadData, [Optional] object DefaultVersion);
        PivotTable Item(object Index);
    }
}
