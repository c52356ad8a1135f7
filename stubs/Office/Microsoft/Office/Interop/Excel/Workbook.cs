/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the Workbook interface, with only
 * the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for a workbook.
    /// </summary>
    public interface Workbook
    {
        string CodeName { get; }
        string FullName { get; }
        string Name { get; }
        string Path { get; }
        object ActiveSheet { get; }
        Connections Connections { get; }
        Names Names { get; }
        SlicerCaches SlicerCaches { get; }
        IconSets IconSets { get; }
        Microsoft.Office.Core.CustomXMLParts CustomXMLParts { get; }
        Sheets Worksheets { get; }
        object BuiltinDocumentProperties { get; }
        bool Saved { get; set; }
        bool ShowPivotTableFieldList { get; set; }
        void SaveAs([Optional] object Filename, [Optional] object FileFormat, [Optional] object Password, [Optional] object WriteResPassword, [Optional] object ReadOnlyRecommended, [Optional] object CreateBackup, XlSaveAsAccessMode AccessMode, [Optional] object ConflictResolution, [Optional] object AddToMru, [Optional] object TextCodepage, [Optional] object TextVisualLayout, [Optional] object Local);
        void SaveCopyAs([Optional] object Filename);
        void Close([Optional] object SaveChanges, [Optional] object Filename, [Optional] object RouteWorkbook);
        void Save();
        PivotCaches PivotCaches();
    }
}
