/*
 * Tests the workbook data store: objects saved into a workbook's custom XML part under a namespace
 * and loaded back, through the report interface's workbook, and a comment's cell asset loaded
 * back outside the add-in saved again.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixvatro.Excel.ExcelDataStore;
using Ixvatro.Vivid.Comments;
using Xunit;

namespace IxvatroTests.Excel
{
    /// <summary>
    /// Each test builds its own InMemoryExcel, so no custom XML part saved by one test can be seen
    /// by another.
    /// </summary>
    public class ExcelDataStoreTests
    {
        /// <summary>
        /// The tests save under this namespace and use a second one, urn:ixvatro-tests:other, to
        /// show that a save or a load under one namespace leaves the other alone.
        /// </summary>
        private const string Namespace = "urn:ixvatro-tests:workbook-state";

        [Fact]
        public void SavedObjectLoadsBackFromItsNamespaceAndReplacesTheOldOne()
        {
            var excel = new InMemoryExcel();
            var workbook = excel.Application.ActiveWorkbook;

            // The list is saved twice under one namespace. Only one part is left, as the count of
            // 1 checks, and the second list is the one that loads back.
            ExcelDataStore.SaveObjectToExcelWorkbook(new List<string> { "old" }, Namespace, workbook);
            ExcelDataStore.SaveObjectToExcelWorkbook(new List<string> { "Sales", "Margin" }, Namespace, workbook);
            // A string saved on its own loads back as a list holding that one string.
            ExcelDataStore.SaveStringToExcelWorkbook("other", "urn:ixvatro-tests:other", workbook);

            Assert.Equal(new List<string> { "Sales", "Margin" }, ExcelDataStore.LoadFirstObjectFromExcelWorkbook(workbook, Namespace));
            Assert.Equal(1, workbook.CustomXmlParts.SelectByNamespace(Namespace).Count);
            Assert.Equal(new List<string> { "other" }, ExcelDataStore.LoadStringsFromExcelWorkbook(workbook, "urn:ixvatro-tests:other"));
        }

        [Fact]
        public void OnlyTheKindsOfObjectTheAddInStoresLoadBack()
        {
            var workbook = new InMemoryExcel().Application.ActiveWorkbook;
            // This is a dictionary from a string to a set of strings, such as a measure and the
            // attributes bound to it.
            var drillthroughMappings = new Dictionary<string, HashSet<string>> { { "[Sales]", new HashSet<string> { "[Region]" } } };

            ExcelDataStore.SaveObjectToExcelWorkbook(drillthroughMappings, Namespace, workbook);
            // A System.Version is saved like any other object but loads back as null, while the
            // dictionary loads back equal to what was saved.
            ExcelDataStore.SaveObjectToExcelWorkbook(new System.Version(1, 2), "urn:ixvatro-tests:other", workbook);

            Assert.Equal(drillthroughMappings, ExcelDataStore.LoadFirstObjectFromExcelWorkbook(workbook, Namespace));
            Assert.Null(ExcelDataStore.LoadFirstObjectFromExcelWorkbook(workbook, "urn:ixvatro-tests:other"));
        }

        [Fact]
        public void ACellAssetLoadedOutsideTheAddInSavesAgainWithItsSheet()
        {
            var excel = new InMemoryExcel();
            var workbook = excel.Application.ActiveWorkbook;
            // The asset wraps the range B2:D5 of the active sheet, which is Sheet1.
            ExcelDataStore.SaveObjectToExcelWorkbook(new CellRangeAsset(workbook.ActiveSheet.GetRange("B2:D5", Type.Missing)), Namespace, workbook);
            var loaded = (CellRangeAsset)ExcelDataStore.LoadFirstObjectFromExcelWorkbook(workbook, Namespace);

            // Outside the add-in's domain the range is not rebuilt, so the asset is saved without one.
            Task save = Task.Run(() => ExcelDataStore.SaveObjectToExcelWorkbook(loaded, Namespace, workbook));

            // The ten-second wait makes a save that hangs fail the test instead of blocking the
            // run.
            Assert.True(save.Wait(TimeSpan.FromSeconds(10)));
            // After the second save, made from a thread-pool task, the asset still names Sheet1.
            Assert.Equal("Sheet1", ((CellRangeAsset)ExcelDataStore.LoadFirstObjectFromExcelWorkbook(workbook, Namespace)).WorksheetName);
        }

        [Fact]
        public void WorkbookWithoutThePartGivesNothing()
        {
            var excel = new InMemoryExcel();

            // When no part exists under the namespace, the object load gives null and the string
            // load gives an empty list, not null.
            Assert.Null(ExcelDataStore.LoadFirstObjectFromExcelWorkbook(excel.Application.ActiveWorkbook, Namespace));
            Assert.Empty(ExcelDataStore.LoadStringsFromExcelWorkbook(excel.Application.ActiveWorkbook, Namespace));
        }
    }
}
