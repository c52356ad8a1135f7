/*
 * Tests the workbook data store: objects saved into a workbook's custom XML part under a namespace
 * and loaded back, through the report interface's workbook.
 */
using System.Collections.Generic;
using Ixvatro.Excel.ExcelDataStore;
using Xunit;

namespace IxvatroTests.Excel
{
    public class ExcelDataStoreTests
    {
        private const string Namespace = "urn:ixvatro-tests:workbook-state";

        [Fact]
        public void SavedObjectLoadsBackFromItsNamespaceAndReplacesTheOldOne()
        {
            var excel = new InMemoryExcel();
            var workbook = excel.Application.ActiveWorkbook;

            ExcelDataStore.SaveObjectToExcelWorkbook(new List<string> { "old" }, Namespace, workbook);
            ExcelDataStore.SaveObjectToExcelWorkbook(new List<string> { "Sales", "Margin" }, Namespace, workbook);
            ExcelDataStore.SaveStringToExcelWorkbook("other", "urn:ixvatro-tests:other", workbook);

            Assert.Equal(new List<string> { "Sales", "Margin" }, ExcelDataStore.LoadFirstObjectFromExcelWorkbook(workbook, Namespace));
            Assert.Equal(1, workbook.CustomXmlParts.SelectByNamespace(Namespace).Count);
            Assert.Equal(new List<string> { "other" }, ExcelDataStore.LoadStringsFromExcelWorkbook(workbook, "urn:ixvatro-tests:other"));
        }

        [Fact]
        public void OnlyTheKindsOfObjectTheAddInStoresLoadBack()
        {
            var workbook = new InMemoryExcel().Application.ActiveWorkbook;
            var drillthroughMappings = new Dictionary<string, HashSet<string>> { { "[Sales]", new HashSet<string> { "[Region]" } } };

            ExcelDataStore.SaveObjectToExcelWorkbook(drillthroughMappings, Namespace, workbook);
            ExcelDataStore.SaveObjectToExcelWorkbook(new System.Version(1, 2), "urn:ixvatro-tests:other", workbook);

            Assert.Equal(drillthroughMappings, ExcelDataStore.LoadFirstObjectFromExcelWorkbook(workbook, Namespace));
            Assert.Null(ExcelDataStore.LoadFirstObjectFromExcelWorkbook(workbook, "urn:ixvatro-tests:other"));
        }

        [Fact]
        public void WorkbookWithoutThePartGivesNothing()
        {
            var excel = new InMemoryExcel();

            Assert.Null(ExcelDataStore.LoadFirstObjectFromExcelWorkbook(excel.Application.ActiveWorkbook, Namespace));
            Assert.Empty(ExcelDataStore.LoadStringsFromExcelWorkbook(excel.Application.ActiveWorkbook, Namespace));
        }
    }
}
