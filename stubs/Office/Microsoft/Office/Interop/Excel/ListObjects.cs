/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the ListObjects interface, with
 * only the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for the tables on a sheet.
    /// </summary>
    public interface ListObjects
    {
        ListObject Add(XlListObjectSourceType SourceType, [Optional] object Source, [Optional] object LinkSource, XlYesNoGuess XlListObjectHasHeaders, [Optional] object Destination);
    }
}
