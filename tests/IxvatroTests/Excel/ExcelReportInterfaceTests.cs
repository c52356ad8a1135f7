/*
 * Tests the report interface over Excel on the in-memory Excel, the way the add-in
 * calls it: the active workbook, sheet, cell and selection, sheets added by name and their
 * visibility, the host's events reaching the report interface's handlers (once each, however many
 * wrappers of a sheet or chart they came through), and context-menu items with their clicks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using M = Microsoft.Office.Interop.Excel;
using R = Ixvatro.ReportInterface;
using X = Ixvatro.Excel.ExcelReportInterface;

namespace IxvatroTests.Excel
{
    /// <summary>
    /// Each test starts a fresh InMemoryExcel, whose one workbook is Book1 with Sheet1. The tests
    /// act through the report interface and turn to excel.Host only where a user action or a host
    /// setting is needed.
    /// </summary>
    public class ExcelReportInterfaceTests
    {
        /// <summary>
        /// Gives the address without dollar signs, such as B2 or B2:C3. Passing true for both flags
        /// gives the absolute form, $B$2:$C$3.
        /// </summary>
        private static string Address(R.Range range)
        {
            return range.GetAddress(false, false, R.ReferenceStyle.XlA1, null, null);
        }

        [Fact]
        public void ApplicationGivesTheActiveWorkbookSheetCellAndSelection()
        {
            var excel = new InMemoryExcel();
            var app = excel.Application;

            // Selecting B2:C3 makes B2, its top-left cell, the active cell.
            app.ActiveSheet.GetRange("B2", "C3").Select();

            Assert.Equal("Book1", app.ActiveWorkbook.Name);
            Assert.Equal("Sheet1", app.ActiveSheet.Name);
            Assert.Equal("$B$2:$C$3", app.RangeSelection.GetAddress(true, true, R.ReferenceStyle.XlA1, null, null));
            Assert.Equal("B2", Address(app.ActiveCell));
            // The selection B2:C3 and the range C3:D9 share only C3. The selection and column A
            // share nothing, and then Intersect gives null instead of an empty range.
            Assert.Equal("C3", Address(app.Intersect(app.RangeSelection, app.ActiveSheet.GetRange("C3:D9", null))));
            Assert.Null(app.Intersect(app.RangeSelection, app.ActiveSheet.GetRange("A:A", null)));
        }

        [Fact]
        public void SheetsAreAddedOnceByNameAndTheirVisibilityMapped()
        {
            var workbook = new InMemoryExcel().Application.ActiveWorkbook;

            var config = workbook.Sheets.Add("Config");
            // Adding a name that already exists gives back the existing sheet instead of a second
            // one.
            Assert.Equal(config, workbook.Sheets.Add("Config"));
            // The very hidden state reads back unchanged through a fresh lookup by name.
            config.Visible = R.SheetVisibility.SheetVeryHidden;

            Assert.Equal(R.SheetVisibility.SheetVeryHidden, workbook.Sheets["Config"].Visible);
        }

        [Fact]
        public void ASheetAddedBeforeAnotherTakesItsPlace()
        {
            var excel = new InMemoryExcel();
            var sheets = excel.Application.ActiveWorkbook.Sheets;

            // With Sheet1 as the before argument, the new sheet takes index 1 and Sheet1 moves to
            // index 2; the indexes start at 1.
            var added = (R.Worksheet)sheets.Add(sheets["Sheet1"], null, 1, R.SheetType.Worksheet);

            Assert.Equal(added.Name, sheets[1].Name);

            // This Worksheets wrapper is built straight over the host's collection, and the assert
            // below reads the result back through the workbook's Sheets.
            var worksheets = new X.Worksheets((M.Worksheets)excel.Host.ActiveWorkbook.Worksheets);
            // With the first sheet as the after argument, the new sheet lands at index 2.
            added = (R.Worksheet)worksheets.Add(null, sheets[1], 1, R.SheetType.Worksheet);

            Assert.Equal(added.Name, sheets[2].Name);
        }

        [Fact]
        public void AnIconSetConditionSetFirstTakesPriorityOne()
        {
            var conditions = new InMemoryExcel().Application.ActiveSheet.GetRange("A1:A3", null).FormatConditions;
            // Two conditions are added, and only the second one shows icons only. After
            // SetFirstPriority, the condition at index 1 must therefore be that second one.
            conditions.AddIconSetCondition();
            var added = conditions.AddIconSetCondition();
            added.ShowIconOnly = true;

            added.SetFirstPriority();

            Assert.True(conditions[1].ShowIconOnly);
        }

        [Fact]
        public void WorkbookEventsReachTheReportInterfaceHandlers()
        {
            var excel = new InMemoryExcel();
            var app = excel.Application;
            var events = new List<string>();
            // Each handler records its event together with the workbook's name, so the asserted
            // list checks both the order of events and the names.
            app.NewWorkbookEvent += workbook => events.Add("new " + workbook.Name);
            app.WorkbookOpen += workbook => events.Add("open " + workbook.Name);
            app.WorkbookBeforeSave += (R.Workbook workbook, bool saveAsUi, ref bool cancel) => events.Add("save " + workbook.Name);
            // A GUID file name in the temp folder keeps separate runs from finding each other's
            // files.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");

            // The workbook is added through the host and gets the name Book2, since InMemoryExcel
            // already added Book1.
            excel.Workbooks.Add();
            var book = app.ActiveWorkbook;
            // The save is recorded as Book2, the name the workbook has before the file is written.
            book.SaveAs(path, null, null, null, null, null, R.SaveAsAccessMode.NoChange, null, null, null, null, null);
            book.Close();
            // Opening the saved file records its file name. Closing records nothing, because no
            // close handler is attached.
            app.Workbooks.Open(path).Close();
            File.Delete(path);

            Assert.Equal(new[] { "new Book2", "save Book2", "open " + Path.GetFileName(path) }, events);
        }

        [Fact]
        public void AHandlerThatCancelsACloseKeepsTheWorkbookOpen()
        {
            var app = new InMemoryExcel().Application;
            // Setting cancel stops the close, so Book1 stays the active workbook.
            app.WorkbookBeforeClose += (R.Workbook workbook, ref bool cancel) => cancel = true;

            app.ActiveWorkbook.Close();

            Assert.Equal("Book1", app.ActiveWorkbook.Name);
        }

        [Fact]
        public void AHandlerThatCancelsASaveKeepsTheWorkbookUnsaved()
        {
            var app = new InMemoryExcel().Application;
            app.WorkbookBeforeSave += (R.Workbook workbook, bool saveAsUi, ref bool cancel) => cancel = true;
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");

            // The save is cancelled before anything is written, so no file appears at the path.
            app.ActiveWorkbook.SaveAs(path, null, null, null, null, null, R.SaveAsAccessMode.NoChange, null, null, null, null, null);

            Assert.False(File.Exists(path));
        }

        [Fact]
        public void SheetEventsReachTheReportInterfaceHandlers()
        {
            var excel = new InMemoryExcel();
            var app = excel.Application;
            var events = new List<string>();
            app.SheetActivate += sheet => events.Add("activate " + sheet.Name);
            // The target is the selected or changed range, recorded by its relative address.
            app.SheetSelectionChange += (sheet, target) => events.Add("select " + Address(target));
            app.SheetChange += (sheet, target) => events.Add("change " + sheet.Name + "!" + Address(target));
            app.SheetPivotTableUpdate += (sheet, table) => events.Add("update " + table.Name);

            var data = app.ActiveWorkbook.Sheets.Add("Data");
            data.GetRange("C4", null).Select();
            app.ActiveCell.Value = "x";
            var table = PivotTableTests.CreateTable(excel, data);
            // This handler is attached to the table's sheet, not to the application. The expected
            // list has it run before the application's handler for the same refresh.
            table.Parent.PivotTableUpdate += (sheet, target) => events.Add("sheet update " + target.Name);
            table.RefreshTable();
            // With the host's events turned off, the change to C5 raises nothing, so the list ends
            // with the refresh.
            excel.Host.EnableEvents = false;
            data.GetRange("C5", null).Value = "y";

            // A new sheet is activated before it is renamed, as in Excel.
            Assert.Equal(new[] { "activate Sheet2", "select C4", "change Data!C4", "sheet update Sales", "update Sales" }, events);
        }

        [Fact]
        public void OneDoubleClickReachesEachSubscriberOfASheetsWrappersOnce()
        {
            var excel = new InMemoryExcel();
            var clicks = new List<string>();
            R.SheetBeforeDoubleClickEventHandler handler = (R.Worksheet sender, R.Range target, ref bool cancel) => clicks.Add("added " + Address(target));
            // Three reads of ActiveSheet give three wrappers of one host sheet.
            var sheets = new[] { excel.Application.ActiveSheet, excel.Application.ActiveSheet, excel.Application.ActiveSheet };

            // The same handler is added through each of the three wrappers, yet it is expected to
            // run only once per double-click.
            foreach (var sheet in sheets)
                sheet.AddBeforeDoubleClickEventHandler(handler);
            // Handlers subscribed with += on two of the wrappers each run once as well.
            sheets[0].BeforeDoubleClick += (R.Worksheet sender, R.Range target, ref bool cancel) => clicks.Add("first");
            sheets[2].BeforeDoubleClick += (R.Worksheet sender, R.Range target, ref bool cancel) => clicks.Add("third");
            // The host's active cell is A1, so the added handler records added A1.
            excel.Host.DoubleClick((OfficeStandIn.ExcelRange)excel.Host.ActiveCell);

            // The clicks are sorted because the test checks which handlers ran, not the order they
            // ran in.
            Assert.Equal(new[] { "added A1", "first", "third" }, clicks.OrderBy(click => click));
        }

        [Fact]
        public void AHandlerAddedAgainToOneChartRunsOnce()
        {
            var chart = new DoubleClickedChart();

            // As the chart poller does, through a new wrapper each time.
            new X.Chart(chart).AddBeforeDoubleClickEventHandler(ChartClicked);
            // The second add goes through another new wrapper of the same chart. It passes an
            // equal delegate, and the handler still runs only once.
            new X.Chart(chart).AddBeforeDoubleClickEventHandler(ChartClicked);
            // A handler subscribed to the event runs in addition to the added handler.
            new X.Chart(chart).BeforeDoubleClick += (int elementId, int arg1, int arg2, ref bool cancel) => _chartClicks.Add("event");
            chart.DoubleClick();

            Assert.Equal(new[] { "event", "handler" }, _chartClicks.OrderBy(click => click));
        }

        /// <summary>
        /// xUnit makes a new instance of the test class for each test, so this list starts empty in
        /// every test.
        /// </summary>
        private readonly List<string> _chartClicks = new List<string>();

        /// <summary>
        /// This is a named method, so each add passes a delegate equal to the one passed before.
        /// </summary>
        private void ChartClicked(int elementId, int arg1, int arg2, ref bool cancel)
        {
            _chartClicks.Add("handler");
        }

        /// <summary>
        /// An interop chart that is double-clicked; the in-memory Excel draws no charts.
        /// </summary>
        private sealed class DoubleClickedChart : M.Chart
        {
            /// <summary>
            /// These members return null or hold a plain value; the test uses only the
            /// double-click.
            /// </summary>
            public M.PivotLayout PivotLayout { get { return null; } }
            public M.ChartArea ChartArea { get { return null; } }
            public string Name { get; set; }
            public object Parent { get { return null; } }
            /// <summary>
            /// DoubleClick below raises this event, and the report interface's chart wrappers
            /// subscribe to it.
            /// </summary>
            public event M.ChartEvents_BeforeDoubleClickEventHandler BeforeDoubleClick;

            /// <summary>
            /// Raises BeforeDoubleClick with element id 1 and both arguments 0. It needs at least
            /// one subscriber, since the event is invoked without a null check.
            /// </summary>
            public void DoubleClick()
            {
                bool cancel = false;
                BeforeDoubleClick(1, 0, 0, ref cancel);
            }
        }

        [Fact]
        public void ContextMenuItemsAreAddedAndTheirClicksReachTheCaller()
        {
            var app = new InMemoryExcel().Application;
            // The PivotTable context menu is looked up by its name in CommandBars.
            var menu = app.CommandBars["PivotTable Context Menu"].Controls;
            var clicked = new List<string>();

            var popup = menu.AddPopup(R.ControlType.Popup);
            popup.Caption = "Vivid";
            var button = popup.Controls.AddButton(R.ControlType.Button);
            button.Caption = "Drill Into";
            // The tag is what FindControlButton later uses to find this button.
            button.Tag = "drill-into";
            button.Click += (R.CommandBarButton control, ref bool cancel) => clicked.Add(control.Caption);
            // Execute runs the button's Click handlers, and the handler records the caption of the
            // control it receives.
            app.CommandBars.FindControlButton(null, 1, "drill-into", null).Execute();

            Assert.Equal(new[] { "Drill Into" }, clicked);
            // Inside the popup, the button can also be found by its caption.
            Assert.Equal("drill-into", popup.Controls["Drill Into"].Tag);
            // Deleting the popup removes the button inside it. The search then gives a button
            // whose Caption is null, not a null button.
            menu["Vivid"].Delete();
            Assert.Null(app.CommandBars.FindControlButton(null, 1, "drill-into", null).Caption);
        }

        [Fact]
        public void AClickHandlerThatCancelsStopsTheButtonsDefaultAction()
        {
            var excel = new InMemoryExcel();
            var button = excel.Application.CommandBars["PivotTable Context Menu"].Controls.AddButton(R.ControlType.Button);
            button.Tag = "drill-into";
            // The only handler sets cancel.
            button.Click += (R.CommandBarButton control, ref bool cancel) => cancel = true;

            // The host's own button, found by the same tag, is the one a user would press.
            var pressed = (OfficeStandIn.OfficeCommandBarButton)excel.Host.CommandBars.FindControl(null, 1, "drill-into", null);

            // Press returns true here, where the one handler cancelled the click.
            Assert.True(pressed.Press());
        }
    }
}
