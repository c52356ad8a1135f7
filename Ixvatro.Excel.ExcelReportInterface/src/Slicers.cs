/*
 * Wraps a spreadsheet slicers collection and hands out a new Slicer adapter for every indexed
 * read, enumerated element or newly added slicer. Only the enumerator checks for a missing
 * collection; the other members forward directly.
 */
using System.Collections;

namespace Ixvatro.Excel.ExcelReportInterface
{
    using Excel = Microsoft.Office.Interop.Excel;

    public class Slicers : Ixvatro.ReportInterface.Slicers
    {
        private Excel.Slicers _slicers;

        public Slicers(Excel.Slicers slicers)
        {
            _slicers = slicers;
        }

        public override ReportInterface.Slicer this[int index]
        {
            get
            {
                return new Slicer(_slicers[index]);
            }
        }

        public override ReportInterface.Slicer this[string index]
        {
            get
            {
                return new Slicer(_slicers[index]);
            }
        }

        public override int Count
        {
            get
            {
                return _slicers.Count;
            }
        }

        /// <summary>
        /// Takes the destination sheet by name and passes all positioning arguments unchanged to
        /// the interop Add.
        /// </summary>
        public override ReportInterface.Slicer Add(string slicerDestinationSheet, object level, string name, string caption, object top, object left, object width, object height)
        {
            return new Slicer(_slicers.Add(slicerDestinationSheet, level, name, caption, top, left, width, height));
        }

        /// <summary>
        /// Works like the name overload, but the destination is a Worksheet adapter whose
        /// ExcelWorksheet is handed to the interop Add.
        /// </summary>
        public override ReportInterface.Slicer Add(ReportInterface.Worksheet slicerDestinationSheet, object level, string name, string caption, object top, object left, object width, object height)
        {
            var destinationSheet = slicerDestinationSheet as Worksheet;

            return new Slicer(_slicers.Add(destinationSheet.ExcelWorksheet, level, name, caption, top, left, width, height));
        }

        public override IEnumerator GetEnumerator()
        {
            // An adapter built around a null collection enumerates as empty.
            if (_slicers == null) yield break;

            foreach (Excel.Slicer value in _slicers)
            {
                yield return new Slicer(value);
            }
        }
    }
}
