/*
 * Stand-in for Excel interop: the pivot items a cell of an in-memory pivot table stands at.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// Pivot items by 1-based position.
    /// </summary>
    public class ExcelPivotItemList : PivotItemList
    {
        private readonly List<ExcelPivotItem> _items;

        public ExcelPivotItemList(List<ExcelPivotItem> items)
        {
            _items = items;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public PivotItem Item(object Index)
        {
            int index = Arguments.ToInt(Index, 0);
            if (index < 1 || index > _items.Count) throw Arguments.BadIndex(Index);
            return _items[index - 1];
        }

        public IEnumerator GetEnumerator()
        {
            return _items.ToArray().GetEnumerator();
        }
    }
}
