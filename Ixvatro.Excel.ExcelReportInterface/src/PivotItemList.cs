/*
 * Gives counted, indexed and enumerated access to a list of pivot items, wrapping each item in a
 * PivotItem when it is requested.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ixvatro.ReportInterface;

namespace Ixvatro.Excel.ExcelReportInterface
{
    public class PivotItemList : Ixvatro.ReportInterface.PivotItemList
    {
        private readonly Microsoft.Office.Interop.Excel.PivotItemList _pivotItemList;

        public PivotItemList(Microsoft.Office.Interop.Excel.PivotItemList pivotItemList)
        {
            _pivotItemList = pivotItemList;
        }

        public override int Count
        {
            get
            {
                // Count and the indexer throw ArgumentException when no list is wrapped, whereas
                // enumeration yields nothing.
                if (_pivotItemList == null) throw new ArgumentException("PivotItemList");
                return _pivotItemList.Count;
            }
        }

        public override Ixvatro.ReportInterface.PivotItem this[int index]
        {
            get 
            {
                if (_pivotItemList == null) throw new ArgumentException("PivotItemList");
                // The index is passed through unchanged to Item. No range check is made here, and
                // each read builds a new wrapper.
                return new PivotItem(_pivotItemList.Item(index));
            }
        }

        public override IEnumerator GetEnumerator()
        {
            if(_pivotItemList == null)
            {
                yield break;
            }

            foreach (Microsoft.Office.Interop.Excel.PivotItem excelPivotItem in _pivotItemList)
            {
                yield return new PivotItem(excelPivotItem);
            }
        }
    }
}
