/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the Application interface, with
 * only the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for the host application.
    /// </summary>
    public interface Application
    {
        bool ScreenUpdating { get; set; }
        bool EnableEvents { get; set; }
        bool DisplayAlerts { get; set; }
        string Version { get; }
        Chart ActiveChart { get; }
        Range ActiveCell { get; }
        Window ActiveWindow { get; }
        object ActiveSheet { get; }
        Workbook ActiveWorkbook { get; }
        Microsoft.Office.Core.LanguageSettings LanguageSettings { get; }
        Workbooks Workbooks { get; }
        Microsoft.Office.Core.CommandBars CommandBars { get; }
        Microsoft.Office.Core.COMAddIns COMAddIns { get; }
        object GetSaveAsFilename([Optional] object InitialFilename, [Optional] object FileFilter, [Optional] object FilterIndex, [Optional] object Title, [Optional] object ButtonText);
        object InputBox(string Prompt, [Optional] object Title, [Optional] object Default, [Optional] object Left, [Optional] object Top, [Optional] object HelpFile, [Optional] object HelpContextID, [Optional] object Type);
        Range Intersect(Range Arg1, Range Arg2, [Optional] object Arg3, [Optional] object Arg4, [Optional] object Arg5, [Optional] object Arg6, [Optional] object Arg7, [Optional] object Arg8, [Optional] object Arg9, [Optional] object Arg10, [Optional] object Arg11, [Optional] object Arg12, [Optional] object Arg13, [Optional] object Arg14, [Optional] object Arg15, [Optional] object Arg16, [Optional] object Arg17, [Optional] object Arg18, [Optional] object Arg19, [Optional] object Arg20, [Optional] object Arg21, [Optional] object Arg22, [Optional] object Arg23, [Optional] object Arg24, [Optional] object Arg25, [Optional] object Arg26, [Optional] object Arg27, [Optional] object Arg28, [Optional] object Arg29, [Optional] object Arg30);
        void Goto([Optional] object Reference, [Optional] object Scroll);
        event AppEvents_SheetActivateEventHandler SheetActivate;
        event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
        event AppEvents_SheetChangeEventHandler SheetChange;
        event AppEvents_SheetPivotTableUpdateEventHandler SheetPivotTableUpdate;
        event AppEvents_SheetBeforeDoubleClickEventHandler SheetBeforeDoubleClick;
        event AppEvents_SheetBeforeRightClickEventHandler SheetBeforeRightClick;
        event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        event AppEvents_NewWorkbookEventHandler NewWorkbook;
        event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;
        event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        event AppEvents_WorkbookPivotTableOpenConnectionEventHandler WorkbookPivotTableOpenConnection;
    }
}
