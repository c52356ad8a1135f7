/*
 * Stand-in for Excel interop: the items of an in-memory pivot field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// The items of a pivot field, by name or 1-based position.
    /// </summary>
    public class ExcelPivotItems : PivotItems
    {
        private readonly List<ExcelPivotItem> _items;

        public ExcelPivotItems(List<ExcelPivotItem> items)
        {
            _items = items;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public object Item(object Index)
        {
            ExcelPivotItem item = Index is string ? _items.Find(i => string.Equals(i.Name, (string)Index, StringComparison.OrdinalIgnoreCase))
                : Arguments.ToInt(Index, 0) >= 1 && Arguments.ToInt(Index, 0) <= _items.Count ? _items[Arguments.ToInt(Index, 0) - 1] : null;
            if (item == null) throw Arguments.BadIndex(Index);
            return item;
        }

        public IEnumerator GetEnumerator()
        {
            return _items.ToArray().GetEnumerator();
        }
    }
}
