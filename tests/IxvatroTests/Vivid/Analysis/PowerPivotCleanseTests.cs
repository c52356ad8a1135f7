/*
 * Tests the PowerPivot cleanse of a saved workbook: the implicit measures that the add-in
 * stores in the workbook's custom XML parts (through the workbook data store, under the implicit
 * measures key and the pivot table's tag, as ContextManager saves them) are extracted from the
 * saved package and injected into the matching PowerPivot pivot customization part. The in-memory
 * Excel saves no Open XML package, so the test writes the package that Excel would save, holding
 * the parts of the in-memory workbook. The rewritten settings are shorter than the saved ones and
 * carry a non-ASCII name.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using Ixvatro.Excel.ExcelDataStore;
using Ixvatro.Vivid;
using Ixvatro.Vivid.InMemory;
using IxvatroTests.Excel;
using Xunit;
using S = DocumentFormat.OpenXml.Spreadsheet;

namespace IxvatroTests.Vivid.Analysis
{
    public class PowerPivotCleanseTests
    {
        private const string Tag = "3f2a9c1b-0d4e";

        private const string Gemini = "<?xml version=\"1.0\" encoding=\"UTF-16\"?><Gemini xmlns=\"http://gemini/pivotcustomization/" + Tag + "\"><CustomContent><![CDATA[<Settings><CalculatedFields><item><key>Sum of Amount</key>" +
            "<value><Column>SalesAmount</Column><Table>FactSales</Table><CalcType>Sum</CalcType></value></item></CalculatedFields></Settings>]]></CustomContent></Gemini>";

        [Fact]
        public void CleanseInjectsTheStoredImplicitMeasuresIntoThePivotCustomization()
        {
            var excel = new InMemoryExcel();
            var workbook = excel.Application.ActiveWorkbook;
            var measures = new XElement("PivotTable", new XAttribute("tag", Tag),
                new XElement("ImplicitMeasure", new XElement("Column", "Preço"), new XElement("Table", "Vendas"), new XElement("Summarization", "Average"), new XElement("Measure", "Sum of Amount")));
            ExcelDataStore.SaveStringToExcelWorkbook(new XDocument(measures).ToString(), VividAddIn.IxvatroImplicitMeasuresNamespaceKey + "!" + Tag, workbook);

            string path = Path.Combine(Path.GetTempPath(), "cleanse-" + System.Guid.NewGuid().ToString("N") + ".xlsx");
            workbook.SaveAs(path, null, null, null, null, null, Ixvatro.ReportInterface.SaveAsAccessMode.NoChange, null, null, null, null, null);
            using (var package = SpreadsheetDocument.Create(path, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
            {
                var workbookPart = package.AddWorkbookPart();
                workbookPart.Workbook = new S.Workbook(new S.Sheets());
                foreach (var part in excel.Host.ActiveWorkbook.CustomXMLParts.Cast<Microsoft.Office.Core.CustomXMLPart>())
                {
                    AddPart(workbookPart, new UTF8Encoding(false).GetBytes(part.XML));
                }
                AddPart(workbookPart, Encoding.Unicode.GetBytes(Gemini));
            }

            Assert.Equal(path, PowerPivotCleanser.Cleanse(workbook));
            Assert.Equal(0, excel.Workbooks.Count);

            using (var package = SpreadsheetDocument.Open(path, false))
            {
                var text = package.WorkbookPart.CustomXmlParts.Select(p => Encoding.Unicode.GetString(ReadAll(p.GetStream()))).Single(t => t.Contains("pivotcustomization"));
                var content = XDocument.Parse(PowerPivotCleanser.RemoveUtf8ByteOrderMark(text)).Root.Elements().Single().Value;
                var value = XDocument.Parse(content).Root.Element("CalculatedFields").Element("item").Element("value");
                Assert.Equal(new[] { "Preço", "Vendas", "Average" }, value.Elements().Select(e => e.Value));
            }
            File.Delete(path);
        }

        private static void AddPart(WorkbookPart workbookPart, byte[] content)
        {
            workbookPart.AddCustomXmlPart(CustomXmlPartType.CustomXml).FeedData(new MemoryStream(content));
        }

        private static byte[] ReadAll(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
