/*
 * Adapts a workbook's sheets collection: it lists and indexes worksheets as Worksheet adapters and
 * adds new ones, translating the sheet type through EnumMapper. Add by name first scans the
 * enumerator for a sheet with that name and creates one only when none matches. Repeated calls
 * with the same name therefore return the same sheet.
 */
using System.Collections;

namespace Ixvatro.Excel.ExcelReportInterface
{
    using Excel = Microsoft.Office.Interop.Excel;

    public class Sheets : Ixvatro.ReportInterface.Sheets
    {
        private Excel.Sheets _sheets;

        /// <summary>
        /// Leaves the collection null until Initialize is called.
        /// </summary>
        public Sheets() { }

        public Sheets(Excel.Sheets sheets)
        {
            Initialize(sheets);
        }

        /// <summary>
        /// An argument that is not a spreadsheet sheets collection sets the field to null. Returns
        /// this so the call can be chained after the parameterless constructor.
        /// </summary>
        public sealed override ReportInterface.Sheets Initialize(object sheets)
        {
            _sheets = sheets as Excel.Sheets;

            return this;
        }

        public override object Add(ReportInterface.Worksheet before, ReportInterface.Worksheet after, int count, ReportInterface.SheetType type)
        {
            if (_sheets == null) return null;
            Worksheet beforeSheet = before as Worksheet;
            Worksheet afterSheet = after as Worksheet;
            return new Worksheet(_sheets.Add(beforeSheet != null ? beforeSheet.ExcelWorksheet : System.Type.Missing, afterSheet != null ? afterSheet.ExcelWorksheet : System.Type.Missing, count, EnumMapper.SheetTypeToXlSheetType(type)) as Excel.Worksheet);
        }

        public override ReportInterface.Worksheet Add(string name)
        {
            Worksheet worksheet = null;

            foreach (Worksheet sheet in this)
            {
                if (sheet.Name == name)
                {
                    worksheet = sheet;
                    break;
                }
            }

            if (worksheet == null)
            {
                // When no sheet matches, adds one worksheet at the default position and renames it
                // only if a non-empty name was given. An empty or null name leaves the
                // application's default sheet name.
                worksheet = Add(null, null, 1, ReportInterface.SheetType.Worksheet) as Worksheet;

                if (!string.IsNullOrEmpty(name) && worksheet != null)
                {
                    worksheet.Name = name;
                }
            }

            return worksheet;
        }

        public override ReportInterface.Worksheet this[string index]
        {
            get
            {
                // Both indexers throw when no collection is set, whereas the enumerator just
                // yields nothing.
                if (_sheets == null) throw new System.ArgumentException("Sheets");

                return new Worksheet(_sheets[index] as Excel.Worksheet);
            }
        }

        public override ReportInterface.Worksheet this[int index]
        {
            get
            {
                if (_sheets == null) throw new System.ArgumentException("Sheets");

                return new Worksheet(_sheets[index] as Excel.Worksheet);
            }
        }

        public override IEnumerator GetEnumerator()
        {
            if (_sheets == null) yield break;

            foreach (Excel.Worksheet value in _sheets)
            {
                yield return new Worksheet(value);
            }
        }
    }
}
