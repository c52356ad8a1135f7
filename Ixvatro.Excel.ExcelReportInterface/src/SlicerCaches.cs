/*
 * Adapts the interop slicer cache collection: lookup by index or name, count, parent workbook,
 * enumeration, and creation of a cache from a pivot table. Every access builds a fresh wrapper
 * around the interop object.
 */
using System.Collections;
using System.Collections.Generic;

namespace Ixvatro.Excel.ExcelReportInterface
{
    public class SlicerCaches : Ixvatro.ReportInterface.SlicerCaches
    {
        private Microsoft.Office.Interop.Excel.SlicerCaches _slicerCaches;

        public SlicerCaches(Microsoft.Office.Interop.Excel.SlicerCaches slicerCaches)
        {
            _slicerCaches = slicerCaches;
        }

        public override Ixvatro.ReportInterface.SlicerCache this[int index]
        {
            get { return new SlicerCache(_slicerCaches[index]); }
        }

        public override Ixvatro.ReportInterface.SlicerCache this[string index]
        {
            get { return new SlicerCache(_slicerCaches[index]); }
        }

        public override int Count
        {
            get { return _slicerCaches.Count; }
        }

        public override Ixvatro.ReportInterface.SlicerCache Add(Ixvatro.ReportInterface.PivotTable source,
            string sourceField, string name)
        {
            // The source must be this layer's PivotTable adapter. For any other implementation the
            // as-cast gives null and PivotTableExcel throws NullReferenceException.
            PivotTable pivotTable = source as PivotTable;
            return new SlicerCache(_slicerCaches.Add(pivotTable.PivotTableExcel, sourceField, name));
        }

        public override Ixvatro.ReportInterface.Workbook Parent
        {
            get { return new Workbook(_slicerCaches.Parent); }
        }

        public override IEnumerator GetEnumerator()
        {
            // A missing collection enumerates as empty. The indexers, Count and Parent have no
            // such check.
            if (_slicerCaches == null)
            {
                yield break;
            }

            foreach (Microsoft.Office.Interop.Excel.SlicerCache slicerCache in _slicerCaches)
            {
                yield return new SlicerCache(slicerCache);
            }
        }
    }
}
