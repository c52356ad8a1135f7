/*
 * Exposes the host spreadsheet application through the report interface's Application type.
 * Initialize stores the host object once. After that, every property and method reads the stored
 * reference and wraps each host object it returns (cells, sheets, workbooks, charts, collections)
 * in a new adapter from this namespace, so two reads never give the same wrapper instance. While
 * no host object is stored, most members return null or do nothing, but a few getters and calls
 * throw ArgumentException. The private event methods turn host event arguments into adapters and
 * pass them to the base class's raise methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using Ixvatro.ReportInterface;
using System.Reflection;
using System.Windows.Forms;

namespace Ixvatro.Excel.ExcelReportInterface
{
    using Excel = Microsoft.Office.Interop.Excel;

    public class Application : ReportInterface.Application
    {
        #region Application Data

        /// <summary>
        /// Host application that every member forwards to. It stays null until Initialize receives
        /// a host application object, and each member checks it before use.
        /// </summary>
        private Excel.Application _application;

        #endregion

        #region Loading

        /// <summary>
        /// The `as` cast stores null for any argument that is not a host application, null
        /// included, instead of failing, which leaves the adapter unloaded. A host application has
        /// its events routed to the handlers below. Returning this lets creation and
        /// initialization be chained.
        /// </summary>
        public sealed override ReportInterface.Application Initialize(object application)
        {
            _application = application as Excel.Application;

            if (_application != null)
            {
                _application.SheetActivate += ApplicationSheetActivate;
                _application.SheetSelectionChange += ApplicationSheetSelectionChange;
                _application.SheetChange += ApplicationSheetChange;
                _application.SheetPivotTableUpdate += ApplicationSheetPivotTableUpdate;
                _application.SheetBeforeDoubleClick += ApplicationSheetBeforeDoubleClick;
                _application.SheetBeforeRightClick += ApplicationSheetBeforeRightClick;
                _application.WorkbookOpen += ApplicationWorkbookOpen;
                _application.NewWorkbook += Application_NewWorkbook;
                _application.WorkbookActivate += ApplicationWorkbookActivate;
                _application.WorkbookBeforeSave += ApplicationWorkbookBeforeSave;
                _application.WorkbookBeforeClose += ApplicationWorkbookBeforeClose;
                _application.WorkbookPivotTableOpenConnection += ApplicationWorkbookPivotTableOpenConnection;
            }

            return this;
        }

        #endregion

        #region Public Properties

        public override bool ScreenUpdating
        {
            get
            {
                // Reading without a host throws, while the setter below ignores the write. Callers
                // can therefore set the flag before loading but cannot query it.
                if (_application == null) { throw new ArgumentException("Application"); }
                return _application.ScreenUpdating;
            }
            set
            {
                if (_application != null) { _application.ScreenUpdating = value; }
            }
        }

        public override bool EnableEvents
        {
            get
            {
                if (_application == null) { throw new ArgumentException("Application"); }
                // Same rule as ScreenUpdating: reading throws when unloaded, and writing is
                // ignored.
                return _application.EnableEvents;
            }
            set
            {
                if (_application != null) { _application.EnableEvents = value; }
            }
        }

        public override ReportInterface.Chart ActiveChart
        {
            get
            {
                if (_application == null) { return null; }
                // The host chart is wrapped without a null check, so when no chart is active the
                // caller gets a Chart adapter around null, not null itself.
                return new ExcelReportInterface.Chart(_application.ActiveChart);
            }
        }

        public override ReportInterface.Range RangeSelection
        {
            get
            {
                if (_application == null) { return null; }
                if (_application.ActiveWindow == null) { return null; }
                return new ExcelReportInterface.Range(_application.ActiveWindow.RangeSelection);
            }
        }

        #endregion

        #region Constructor

        public Application()
        {
        }

        /// <summary>
        /// Each handler wraps the raw event arguments in adapters and calls the matching base raise
        /// method. The sender is cast with `as`, so a sheet that is not a worksheet arrives as a
        /// Worksheet adapter around null.
        /// </summary>
        void ApplicationSheetActivate(object worksheet)
        {
            base.OnSheetActivate(new ExcelReportInterface.Worksheet(worksheet as Excel.Worksheet));
        }

        void ApplicationSheetSelectionChange(object worksheet, Excel.Range target)
        {
            base.OnSheetSelectionChange(new ExcelReportInterface.Worksheet(worksheet as Excel.Worksheet), new ExcelReportInterface.Range(target));
        }

        void ApplicationSheetChange(object worksheet, Excel.Range target)
        {
            base.OnSheetChange(new ExcelReportInterface.Worksheet(worksheet as Excel.Worksheet), new ExcelReportInterface.Range(target));
        }

        void ApplicationSheetPivotTableUpdate(object worksheet, Excel.PivotTable target)
        {
            base.OnSheetPivotTableUpdate(new ExcelReportInterface.Worksheet(worksheet as Excel.Worksheet), new ExcelReportInterface.PivotTable(target));
        }

        void ApplicationWorkbookOpen(Excel.Workbook workbook)
        {
            base.OnWorkbookOpen(new Ixvatro.Excel.ExcelReportInterface.Workbook(workbook));
        }

        void Application_NewWorkbook(Excel.Workbook workbook)
        {
            base.OnNewWorkbookEvent(new Ixvatro.Excel.ExcelReportInterface.Workbook(workbook));
        }

        void ApplicationSheetBeforeDoubleClick(object sheet, Excel.Range target, ref bool cancel)
        {
            // Cancel is passed by reference so that a value set by the base handler flows back to
            // the host and can stop the host's own double-click action.
            base.OnSheetBeforeDoubleClick(new Worksheet(sheet as Excel.Worksheet), new Ixvatro.Excel.ExcelReportInterface.Range(target), ref cancel);
        }

        void ApplicationWorkbookActivate(Excel.Workbook workbook)
        {
            base.OnWorkbookActivate(new Ixvatro.Excel.ExcelReportInterface.Workbook(workbook));
        }

        void ApplicationWorkbookBeforeSave(Excel.Workbook workbook, bool saveAsUi, ref bool cancel)
        {
            base.OnWorkbookBeforeSave(new Ixvatro.Excel.ExcelReportInterface.Workbook(workbook), saveAsUi, ref cancel);
        }

        void ApplicationWorkbookBeforeClose(Excel.Workbook workbook, ref bool cancel)
        {
            base.OnWorkbookBeforeClose(new Ixvatro.Excel.ExcelReportInterface.Workbook(workbook), ref cancel);
        }

        void ApplicationWorkbookPivotTableOpenConnection(Excel.Workbook workbook, Excel.PivotTable target)
        {
            base.OnWorkbookPivotTableOpenConnection(new Ixvatro.Excel.ExcelReportInterface.Workbook(workbook), new Ixvatro.Excel.ExcelReportInterface.PivotTable(target));
        }

        void ApplicationSheetBeforeRightClick(object sheet, Excel.Range target, ref bool cancel)
        {
            base.OnSheetBeforeRightClick(new Worksheet(sheet as Excel.Worksheet), new Ixvatro.Excel.ExcelReportInterface.Range(target), ref cancel);
        }

        public override ReportInterface.Range ActiveCell
        {
            get
            {
                return _application != null ? new ExcelReportInterface.Range(_application.ActiveCell) : null;
            }
        }

        public override ReportInterface.Worksheet ActiveSheet
        {
            get
            {
                // An active sheet that is not a worksheet, such as a chart sheet, fails the `as`
                // cast and yields a Worksheet adapter around null.
                return (_application != null) ? new Ixvatro.Excel.ExcelReportInterface.Worksheet(_application.ActiveSheet as Excel.Worksheet) : null;
            }
        }

        public override ReportInterface.Workbook ActiveWorkbook
        {
            get
            {
                if (_application != null)
                {
                    // Unlike ActiveChart, a host with no open workbook gives null here rather than
                    // an adapter around null.
                    return (_application.ActiveWorkbook == null) ? null : new Ixvatro.Excel.ExcelReportInterface.Workbook(_application.ActiveWorkbook);
                }
                return null;
            }
        }

        public override ReportInterface.LanguageSettings LanguageSettings
        {
            get
            {
                if (_application == null) { return null; }

                return new LanguageSettings(_application.LanguageSettings);
            }
        }

        public override ReportInterface.Workbooks Workbooks
        {
            get
            {
                if (_application != null)
                {
                    return new ExcelReportInterface.Workbooks(_application.Workbooks);
                }
                return null;
            }
        }

        public override object GetSaveAsFileName(string initialFileName, string fileFilter, int? filterIndex, string title, string buttonText)
        {
            if (_application == null) { throw new ArgumentException("Application"); }
            // Null optional arguments become Type.Missing so the host applies its own defaults.
            // The nullable filterIndex is boxed only when it has a value. The host's result is
            // returned unchanged as object, so callers must check its type instead of assuming a
            // file name string.
            return _application.GetSaveAsFilename(initialFileName, fileFilter ?? Type.Missing, filterIndex??Type.Missing, title??Type.Missing, buttonText??Type.Missing);
        }

        public override ReportInterface.CommandBars CommandBars
        {
            get
            {
                if (_application != null)
                {
                    return new ExcelReportInterface.CommandBars(_application.CommandBars);
                }
                else return null;
            }
        }

        public override ReportInterface.Range InputBox(string prompt, string title, ReportInterface.Range defaultRange, int? left, int? top, string helpFile, string helpContextId,
            int returnType)
        {
            if (_application == null) { throw new ArgumentException("Application"); }

            // Only a Range adapter from this namespace can supply a default. Any other
            // implementation, or null, is treated as no default and sent as Type.Missing.
            ExcelReportInterface.Range excelRange = defaultRange as ExcelReportInterface.Range;

            // The host result is cast with `as`, so any answer that is not a range gives a Range
            // adapter around null. This happens, for example, when returnType asks for a number or
            // the user cancels.
            return new ExcelReportInterface.Range(_application.InputBox(prompt, title ?? Type.Missing, (excelRange != null) ? excelRange.ExcelRange : Type.Missing,
                left.HasValue ? (object)left.GetValueOrDefault() : Type.Missing,
                top.HasValue ? (object)top.GetValueOrDefault() : Type.Missing,
                helpFile ?? Type.Missing, helpContextId ?? Type.Missing, returnType) as Excel.Range);
        }

        public override ReportInterface.Range Intersect(ReportInterface.Range range1, ReportInterface.Range range2)
        {
            if (_application != null)
            {
                ExcelReportInterface.Range r1 = range1 as ExcelReportInterface.Range;
                ExcelReportInterface.Range r2 = range2 as ExcelReportInterface.Range;
                // Both inputs must be adapters from this namespace. A null or foreign Range
                // implementation makes the method return null without calling the host.
                if (r1 == null || r2 == null) { return null; }
                Excel.Range r;
                // The host's Intersect takes thirty range parameters. Only the first two are
                // filled, and the other twenty-eight are passed as Missing.Value.
                r = _application.Intersect(r1.ExcelRange, r2.ExcelRange, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                    Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                    Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                    Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);

                // The host gives null when the ranges do not overlap, and that case is returned as
                // null rather than as an adapter around null.
                if (r == null) { return null; }
                return new ExcelReportInterface.Range(r);
            }
            return null;
        }

        public override ReportInterface.Range Intersect(ReportInterface.Range range1, ReportInterface.Range range2, ReportInterface.Range range3)
        {
            if (_application != null)
            {
                ExcelReportInterface.Range r1 = range1 as ExcelReportInterface.Range;
                ExcelReportInterface.Range r2 = range2 as ExcelReportInterface.Range;
                ExcelReportInterface.Range r3 = range3 as ExcelReportInterface.Range;
                if (r1 == null || r2 == null || r3 == null) { return null; }
                Excel.Range r;
                // Same call with a third range filled, so twenty-seven Missing.Value placeholders
                // complete the thirty parameters.
                r = _application.Intersect(r1.ExcelRange, r2.ExcelRange, r3.ExcelRange, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                    Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                    Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                    Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);

                if (r == null) { return null; }
                return new ExcelReportInterface.Range(r);
            }
            return null;
        }

        public override string Version
        {
            get { return _application != null ? _application.Version : null; }
        }

        public override void GotoLocation(ReportInterface.Range range, bool scroll)
        {
            if (_application != null)
            {
                ExcelReportInterface.Range excelRange = range as ExcelReportInterface.Range;

                // A null or foreign range makes the call do nothing. Passing scroll as true asks
                // the host to scroll the window so the range's upper-left cell sits at the top
                // left.
                if (excelRange != null) { _application.Goto(excelRange.ExcelRange, scroll); }
            }
        }
        #endregion
    }
}
