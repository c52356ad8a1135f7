/*
 * Tests where the pivot-table transformations are offered: a transformation packaged as
 * VividAddIn.InitializeContextMenus registers it, matched against the cell location that Helper
 * reads from the in-memory Excel's pivot table. The registration itself,
 * showing the menu and carrying the transformation out go through VividAddIn and
 * VividGlobals.VividAddIn (its command bars, its context manager), which Mono can't load since the
 * add-in's pane fields are WPF controls; a cell where a transformation is not valid withdraws its
 * menu without reaching them.
 */
using System.Collections.Generic;
using Ixvatro.Vivid;
using Ixvatro.Vivid.Transformations;
using Ixvatro.Vivid.Transforms;
using Ixvatro.Vivid.Utility;
using IxvatroTests.Excel;
using Xunit;
using R = Ixvatro.ReportInterface;

namespace IxvatroTests.Vivid.Analysis
{
    public class TransformationMenuTests
    {
        [Fact]
        public void TransformationsAreOfferedOnlyOnTheCellTypesTheyAreRegisteredFor()
        {
            var excel = new InMemoryExcel();
            var sheet = excel.Application.ActiveSheet;
            var table = PivotTableTests.CreateTable(excel, sheet);
            table.CubeFields["[Product].[Category]"].Orientation = R.PivotFieldOrientation.RowField;
            table.AddDataField(table.CubeFields["[Measures].[Sales Amount]"], "Sales");

            // A4 is the row field's item Bikes, B4 its value, A5 the grand total.
            var isolateCell = new TransformationPackage(new TransformationBase(null, VividAddIn.AlwaysTrue), IsolateCell.CreateContextMenuItems,
                "Vivid Isolate Cell", new List<CellLocationType> { CellLocationType.PivotCellValue }, ContextMenuType.PivotTable);
            var pushToFilter = new TransformationPackage(new TransformationBase(null, VividAddIn.AlwaysTrue), PushToFilter.CreateContextMenuItems,
                "Vivid Push To Filter", new List<CellLocationType> { CellLocationType.PivotCellPivotField, CellLocationType.PivotCellPivotItem }, ContextMenuType.PivotTable);

            Assert.True(isolateCell.IsValidLocation(Helper.GetCellLocationType(sheet.GetRange("B4", null))));
            Assert.True(pushToFilter.IsValidLocation(Helper.GetCellLocationType(sheet.GetRange("A4", null))));

            // Where a transformation is not valid its menu is withdrawn, and nothing is shown.
            Assert.False(isolateCell.CreateContextMenu(sheet.GetRange("A4", null)));
            Assert.False(pushToFilter.CreateContextMenu(sheet.GetRange("B4", null)));
            Assert.False(pushToFilter.CreateContextMenu(sheet.GetRange("A5", null)));
            Assert.False(isolateCell.CreateContextMenu(sheet.GetRange("D1", null)));
            Assert.Empty(ContextMenuManager.Buttons);
        }
    }
}
