/*
 * Stand-in for Excel interop: the application of the plain in-memory Excel. It holds the open
 * workbooks, the command bars, the COM add-ins and the application flags, answers the active
 * workbook, sheet, cell and selection, and raises the application events while EnableEvents is on.
 * Dialogs (InputBox, GetSaveAsFilename) are answered as if the user accepted what was proposed.
 */
using System;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// The in-memory Excel application.
    /// </summary>
    public class ExcelApplication : Application
    {
        private readonly ExcelWorkbooks _workbooks;
        private readonly OfficeCommandBars _commandBars = new OfficeCommandBars();
        private readonly OfficeComAddIns _comAddIns = new OfficeComAddIns();
        private readonly OfficeLanguageSettings _languageSettings = new OfficeLanguageSettings();

        public ExcelApplication()
        {
            _workbooks = new ExcelWorkbooks(this);
            ScreenUpdating = true;
            EnableEvents = true;
            DisplayAlerts = true;
        }

        public bool ScreenUpdating { get; set; }

        public bool EnableEvents { get; set; }

        public bool DisplayAlerts { get; set; }

        public string Version
        {
            get { return "16.0"; }
        }

        /// <summary>
        /// The in-memory Excel has no charts, so no chart is ever active.
        /// </summary>
        public Chart ActiveChart
        {
            get { return null; }
        }

        public Range ActiveCell
        {
            get
            {
                ExcelWorksheet sheet = ActiveSheet as ExcelWorksheet;
                return sheet == null ? null : sheet.ActiveCell;
            }
        }

        public Window ActiveWindow
        {
            get { return ActiveWorkbook == null ? null : new ExcelWindow(this); }
        }

        public object ActiveSheet
        {
            get { return ActiveWorkbook == null ? null : ActiveWorkbook.ActiveSheet; }
        }

        /// <summary>
        /// The workbook last added, opened or activated that is still open.
        /// </summary>
        public Workbook ActiveWorkbook
        {
            get { return _workbooks.Active; }
        }

        public Microsoft.Office.Core.LanguageSettings LanguageSettings
        {
            get { return _languageSettings; }
        }

        public Workbooks Workbooks
        {
            get { return _workbooks; }
        }

        public Microsoft.Office.Core.CommandBars CommandBars
        {
            get { return _commandBars; }
        }

        public Microsoft.Office.Core.COMAddIns COMAddIns
        {
            get { return _comAddIns; }
        }

        /// <summary>
        /// The user accepts the proposed file name; with none proposed the dialog is cancelled,
        /// which Excel reports as false.
        /// </summary>
        public object GetSaveAsFilename(object InitialFilename, object FileFilter, object FilterIndex, object Title, object ButtonText)
        {
            string fileName = Arguments.ToText(InitialFilename);
            return string.IsNullOrEmpty(fileName) ? (object)false : fileName;
        }

        /// <summary>
        /// The user accepts the default; with no default the box is cancelled (false).
        /// </summary>
        public object InputBox(string Prompt, object Title, object Default, object Left, object Top, object HelpFile, object HelpContextID, object Type)
        {
            return Arguments.IsMissing(Default) ? false : Default;
        }

        /// <summary>
        /// The cells common to every range given, or null when they do not overlap. Ranges must
        /// lie on one sheet.
        /// </summary>
        public Range Intersect(Range Arg1, Range Arg2, object Arg3, object Arg4, object Arg5, object Arg6, object Arg7, object Arg8, object Arg9, object Arg10, object Arg11, object Arg12, object Arg13, object Arg14, object Arg15, object Arg16, object Arg17, object Arg18, object Arg19, object Arg20, object Arg21, object Arg22, object Arg23, object Arg24, object Arg25, object Arg26, object Arg27, object Arg28, object Arg29, object Arg30)
        {
            ExcelRange result = Intersect((ExcelRange)Arg1, (ExcelRange)Arg2);
            foreach (object more in new[] { Arg3, Arg4, Arg5, Arg6, Arg7, Arg8, Arg9, Arg10, Arg11, Arg12, Arg13, Arg14, Arg15, Arg16, Arg17, Arg18, Arg19, Arg20, Arg21, Arg22, Arg23, Arg24, Arg25, Arg26, Arg27, Arg28, Arg29, Arg30 })
            {
                if (result == null || Arguments.IsMissing(more)) continue;
                result = Intersect(result, (ExcelRange)more);
            }
            return result;
        }

        private static ExcelRange Intersect(ExcelRange a, ExcelRange b)
        {
            if (a.Sheet != b.Sheet) throw Arguments.Error("Intersect needs ranges on one sheet.");
            int row1 = Math.Max(a.Row, b.Row), column1 = Math.Max(a.Column, b.Column);
            int row2 = Math.Min(a.LastRow, b.LastRow), column2 = Math.Min(a.LastColumn, b.LastColumn);
            return row1 > row2 || column1 > column2 ? null : new ExcelRange(a.Sheet, row1, column1, row2, column2);
        }

        /// <summary>
        /// Activates the range's sheet and selects the range.
        /// </summary>
        public void Goto(object Reference, object Scroll)
        {
            ExcelRange range = Reference as ExcelRange;
            if (range == null) throw Arguments.Error("Goto needs a range.");
            range.Select();
        }

        public event AppEvents_SheetActivateEventHandler SheetActivate;
        public event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
        public event AppEvents_SheetChangeEventHandler SheetChange;
        public event AppEvents_SheetPivotTableUpdateEventHandler SheetPivotTableUpdate;
        public event AppEvents_SheetBeforeDoubleClickEventHandler SheetBeforeDoubleClick;
        public event AppEvents_SheetBeforeRightClickEventHandler SheetBeforeRightClick;
        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        public event AppEvents_NewWorkbookEventHandler NewWorkbook;
        public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        public event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;
        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        public event AppEvents_WorkbookPivotTableOpenConnectionEventHandler WorkbookPivotTableOpenConnection;

        /// <summary>
        /// Plays the user double-clicking a cell: the sheet's event, then the application's.
        /// Returns true when a handler cancelled Excel's own action.
        /// </summary>
        public bool DoubleClick(ExcelRange target)
        {
            bool cancel = false;
            if (!EnableEvents) return cancel;
            target.Sheet.RaiseBeforeDoubleClick(target, ref cancel);
            if (SheetBeforeDoubleClick != null) SheetBeforeDoubleClick(target.Sheet, target, ref cancel);
            return cancel;
        }

        internal void OnSheetActivate(ExcelWorksheet sheet)
        {
            if (EnableEvents && SheetActivate != null) SheetActivate(sheet);
        }

        internal void OnSheetSelectionChange(ExcelWorksheet sheet, ExcelRange target)
        {
            if (EnableEvents && SheetSelectionChange != null) SheetSelectionChange(sheet, target);
        }

        internal void OnSheetChange(ExcelWorksheet sheet, ExcelRange target)
        {
            if (EnableEvents && SheetChange != null) SheetChange(sheet, target);
        }

        internal void OnSheetPivotTableUpdate(ExcelWorksheet sheet, ExcelPivotTable target)
        {
            if (!EnableEvents) return;
            sheet.RaisePivotTableUpdate(target);
            if (SheetPivotTableUpdate != null) SheetPivotTableUpdate(sheet, target);
        }

        internal void OnWorkbookOpen(ExcelWorkbook workbook)
        {
            if (EnableEvents && WorkbookOpen != null) WorkbookOpen(workbook);
        }

        internal void OnNewWorkbook(ExcelWorkbook workbook)
        {
            if (EnableEvents && NewWorkbook != null) NewWorkbook(workbook);
        }

        internal void OnWorkbookActivate(ExcelWorkbook workbook)
        {
            if (EnableEvents && WorkbookActivate != null) WorkbookActivate(workbook);
        }

        /// <summary>
        /// Returns true when a handler cancelled the save.
        /// </summary>
        internal bool OnWorkbookBeforeSave(ExcelWorkbook workbook, bool saveAsUi)
        {
            bool cancel = false;
            if (EnableEvents && WorkbookBeforeSave != null) WorkbookBeforeSave(workbook, saveAsUi, ref cancel);
            return cancel;
        }

        /// <summary>
        /// Returns true when a handler cancelled the close.
        /// </summary>
        internal bool OnWorkbookBeforeClose(ExcelWorkbook workbook)
        {
            bool cancel = false;
            if (EnableEvents && WorkbookBeforeClose != null) WorkbookBeforeClose(workbook, ref cancel);
            return cancel;
        }

        internal void OnWorkbookPivotTableOpenConnection(ExcelWorkbook workbook, ExcelPivotTable target)
        {
            if (EnableEvents && WorkbookPivotTableOpenConnection != null) WorkbookPivotTableOpenConnection(workbook, target);
        }
    }
}
