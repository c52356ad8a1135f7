/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the Worksheet interface, with only
 * the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for a worksheet; its events are in DocEvents_Event.
    /// </summary>
    public interface Worksheet : DocEvents_Event
    {
        new void Activate();
        void Delete();
        string Name { get; set; }
        XlSheetVisibility Visible { get; set; }
        ListObjects ListObjects { get; }
        object ChartObjects([Optional] object Index);
        object PivotTables([Optional] object Index);
        object Parent { get; }
        Range get_Range(object Cell1, [Optional] object Cell2);
        void Protect([Optional] object Password, [Optional] object DrawingObjects, [Optional] object Contents, [Optional] object Scenarios, [Optional] object UserInterfaceOnly, [Optional] object AllowFormattingCells, [Optional] object AllowFormattingColumns, [Optional] object AllowFormattingRows, [Optional] object AllowInsertingColumns, [Optional] object AllowInsertingRows, [Optional] object AllowInsertingHyperlinks, [Optional] object AllowDeletingColumns, [Optional] object AllowDeletingRows, [Optional] object AllowSorting, [Optional] object AllowFiltering, [Optional] object AllowUsingPivotTables);
        void SaveAs(string Filename, [Optional] object FileFormat, [Optional] object Password, [Optional] object WriteResPassword, [Optional] object ReadOnlyRecommended, [Optional] object CreateBackup, [Optional] object AddToMru, [Optional] object TextCodepage, [Optional] object TextVisualLayout, [Optional] object Local);
        void SetBackgroundPicture(string Filename);
        void Unprotect([Optional] object Password);
    }
}
