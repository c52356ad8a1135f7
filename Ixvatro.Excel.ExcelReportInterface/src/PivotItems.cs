/*
 * Presents a host pivot item collection as the report interface's PivotItems. The collection is
 * set only through the constructor, since Initialize always throws. Items are wrapped in new
 * PivotItem adapters both on indexing and during enumeration.
 */
using System;
using System.Collections;

namespace Ixvatro.Excel.ExcelReportInterface
{
    using Excel = Microsoft.Office.Interop.Excel;

    public class PivotItems : Ixvatro.ReportInterface.PivotItems
    {
        private readonly Excel.PivotItems _pivotItems;

        public PivotItems(Excel.PivotItems pivotItems)
        {
            _pivotItems = pivotItems;
        }

        public override ReportInterface.PivotItems Initialize(object pivotItems)
        {
            throw new NotSupportedException();
        }

        public override int Count
        {
            get
            {
                // A count of -1 marks an unloaded adapter, so callers can tell it apart from an
                // empty collection, which reports 0.
                if (_pivotItems == null) { return -1; }
                return _pivotItems.Count;
            }
        }

        public override ReportInterface.PivotItem this[int index]
        {
            get
            {
                if (_pivotItems == null) { return null; }
                // The index goes to the host unchanged, so it follows the host's 1-based item
                // numbering.
                return new PivotItem(_pivotItems.Item(index) as Excel.PivotItem);
            }
        }

        public override IEnumerator GetEnumerator()
        {
            if (_pivotItems == null) { yield break; }

            foreach (Excel.PivotItem pivotItem in _pivotItems)
            {
                yield return new PivotItem(pivotItem);
            }
        }
    }
}
