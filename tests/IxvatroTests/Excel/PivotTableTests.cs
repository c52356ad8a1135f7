/*
 * Tests OLAP pivot tables through the report interface over Excel on the in-memory
 * Excel, the way the add-in builds and changes them: a cache over the workbook's cube connection,
 * whose command type changes without touching its connection string, cube fields moved between
 * areas and positions through EnumMapper, and calculated members and sets with their types, the
 * host's alerts restored after a failed add.
 */
using System;
using System.Linq;
using OfficeStandIn;
using Microsoft.Office.Interop.Excel;
using Xunit;
using R = Ixvatro.ReportInterface;
using X = Ixvatro.Excel.ExcelReportInterface;

namespace IxvatroTests.Excel
{
    public class PivotTableTests
    {
        /// <summary>
        /// A pivot table "Sales" at A3 over the cube Sales, holding the cube fields the cube
        /// gives: two hierarchies with their levels and items, and a measure.
        /// </summary>
        internal static R.PivotTable CreateTable(InMemoryExcel excel, R.Worksheet sheet)
        {
            var workbook = excel.Application.ActiveWorkbook;
            ((ExcelConnections)excel.Host.ActiveWorkbook.Connections).Add("Sales", "", "OLEDB;Provider=MSOLAP;Data Source=sales.xml", "Sales", XlCmdType.xlCmdCube);
            var cache = workbook.PivotCaches().Create(R.PivotTableSourceType.External, workbook.Connections.Cast<R.WorkbookConnection>().Single(), R.PivotTableVersionList.PivotTableVersion12);
            var table = cache.CreatePivotTable(sheet.GetRange("A3", "A3"), "Sales", null, R.PivotTableVersionList.PivotTableVersion12);

            var cubeFields = (ExcelCubeFields)((X.PivotTable)table).PivotTableExcel.CubeFields;
            var year = cubeFields.Add("[Date].[Year]", XlCubeFieldType.xlHierarchy).AddPivotField("[Date].[Year].[Year]");
            year.AddItem("[Date].[Year].&[2013]", "2013");
            year.AddItem("[Date].[Year].&[2014]", "2014");
            cubeFields.Add("[Product].[Category]", XlCubeFieldType.xlHierarchy).AddPivotField("[Product].[Category].[Category]").AddItem("[Product].[Category].&[1]", "Bikes");
            cubeFields.Add("[Measures].[Sales Amount]", XlCubeFieldType.xlMeasure);
            return table;
        }

        [Fact]
        public void TheConnectionsCommandTypeChangesAndItsConnectionStringStays()
        {
            var excel = new InMemoryExcel();
            CreateTable(excel, excel.Application.ActiveSheet);
            var connection = excel.Application.ActiveWorkbook.Connections.Cast<R.WorkbookConnection>().Single().OleDBConnection;

            connection.CommandType = R.CmdType.CmdSql;

            Assert.Equal(R.CmdType.CmdSql, connection.CommandType);
            Assert.Equal("OLEDB;Provider=MSOLAP;Data Source=sales.xml", connection.Connection);
        }

        [Fact]
        public void CubeFieldsTakeTheAreaAndPositionTheyAreGiven()
        {
            var excel = new InMemoryExcel();
            var table = CreateTable(excel, excel.Application.ActiveSheet);

            table.CubeFields["[Date].[Year]"].Orientation = R.PivotFieldOrientation.RowField;
            table.CubeFields["[Product].[Category]"].Orientation = R.PivotFieldOrientation.RowField;
            table.CubeFields["[Product].[Category]"].Position = 1;
            table.AddDataField(table.CubeFields["[Measures].[Sales Amount]"], "Sales");

            Assert.Equal(new[] { "[Product].[Category].[Category]", "[Date].[Year].[Year]" }, table.GetRowFields.Cast<R.PivotField>().Select(f => f.Name));
            Assert.Equal(2.0, table.PivotField("[Date].[Year].[Year]").Position);
            Assert.Equal(R.PivotFieldOrientation.DataField, table.GetDataField("[Measures].[Sales Amount]").Orientation);
            Assert.Equal(R.CubeFieldSubtype.CubeHierarchy, table.CubeFields[1].CubeFieldSubtype);

            table.PivotField("[Date].[Year].[Year]").Orientation = R.PivotFieldOrientation.PageField;

            Assert.Equal(R.PivotFieldOrientation.PageField, table.CubeFields["[Date].[Year]"].Orientation);
        }

        [Fact]
        public void CalculatedMembersTakeTheirTypeAndAFailedAddRestoresAlerts()
        {
            var excel = new InMemoryExcel();
            var members = CreateTable(excel, excel.Application.ActiveSheet).CalculatedMembers;
            var table = excel.Application.ActiveSheet.PivotTable("Sales");

            members.Add("[Measures].[Margin]", "[Measures].[Sales Amount] * 0.1", null, R.CalculatedMemberType.CalculatedMember);
            members.Add("[Top Years]", "TopCount([Date].[Year].Members, 2)", null, R.CalculatedMemberType.CalculatedSet);

            Assert.Equal(R.CalculatedMemberType.CalculatedSet, members["[Top Years]"].Type);
            Assert.Equal(R.CubeFieldSubtype.CubeCalculatedMeasure, table.CubeFields["[Measures].[Margin]"].CubeFieldSubtype);
            Assert.ThrowsAny<Exception>(() => members.Add("[Measures].[Margin]", "1", null, null));
            Assert.True(excel.Host.DisplayAlerts);
        }
    }
}
