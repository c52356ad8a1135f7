/*
 * Adapts the set of pivot tables attached to a slicer cache. Tables can be attached, detached by
 * adapter, name or index, looked up, counted and enumerated. Adapter arguments are unwrapped to
 * their interop pivot table before each call. Name and index arguments are passed straight through
 * to the interop collection.
 */
using System.Collections;
using System.Collections.Generic;

namespace Ixvatro.Excel.ExcelReportInterface
{
    public class SlicerPivotTables : Ixvatro.ReportInterface.SlicerPivotTables
    {
        private Microsoft.Office.Interop.Excel.SlicerPivotTables _slicerPivotTables;

        public SlicerPivotTables(Microsoft.Office.Interop.Excel.SlicerPivotTables slicerPivotTables)
        {
            _slicerPivotTables = slicerPivotTables;
        }

        public override void AddPivotTable(Ixvatro.ReportInterface.PivotTable pivotTable)
        {
            // The argument must be this layer's PivotTable adapter. Otherwise the as-cast gives
            // null and reading PivotTableExcel throws NullReferenceException.
            PivotTable pivotTableExcel = pivotTable as PivotTable;
            _slicerPivotTables.AddPivotTable(pivotTableExcel.PivotTableExcel);
        }

        public override void RemovePivotTable(Ixvatro.ReportInterface.PivotTable pivotTable)
        {
            // Has the same adapter-only precondition as AddPivotTable.
            PivotTable pivotTableExcel = pivotTable as PivotTable;
            _slicerPivotTables.RemovePivotTable(pivotTableExcel.PivotTableExcel);
        }

        public override void RemovePivotTable(string pivotTable)
        {
            _slicerPivotTables.RemovePivotTable(pivotTable);
        }

        public override void RemovePivotTable(int pivotTable)
        {
            _slicerPivotTables.RemovePivotTable(pivotTable);
        }

        public override Ixvatro.ReportInterface.PivotTable this[int index]
        {
            get { return new PivotTable(_slicerPivotTables[index]); }
        }

        public override Ixvatro.ReportInterface.PivotTable this[string index]
        {
            get { return new PivotTable(_slicerPivotTables[index]); }
        }

        public override int Count
        {
            get { return _slicerPivotTables.Count; }
        }

        public override Ixvatro.ReportInterface.SlicerCache Parent
        {
            get { return new SlicerCache(_slicerPivotTables.Parent); }
        }

        public override IEnumerator GetEnumerator()
        {
            // A missing collection enumerates as empty. Each yielded item is a new PivotTable
            // wrapper.
            if (_slicerPivotTables == null)
            {
                yield break;
            }

            foreach (Microsoft.Office.Interop.Excel.PivotTable pivotTable in _slicerPivotTables)
            {
                yield return new PivotTable(pivotTable);
            }
        }
    }
}
