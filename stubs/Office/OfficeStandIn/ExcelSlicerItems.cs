/*
 * Stand-in for Excel interop: the items of an in-memory slicer cache level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// Slicer items by unique name or 1-based position.
    /// </summary>
    public class ExcelSlicerItems : SlicerItems
    {
        private readonly ExcelSlicerCache _cache;
        private readonly List<ExcelSlicerItem> _items;

        public ExcelSlicerItems(ExcelSlicerCache cache, List<ExcelSlicerItem> items)
        {
            _cache = cache;
            _items = items;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public SlicerCache Parent
        {
            get { return _cache; }
        }

        public SlicerItem this[object Index]
        {
            get
            {
                ExcelSlicerItem item = Index is string ? _items.Find(i => string.Equals(i.Name, (string)Index, StringComparison.OrdinalIgnoreCase))
                    : Arguments.ToInt(Index, 0) >= 1 && Arguments.ToInt(Index, 0) <= _items.Count ? _items[Arguments.ToInt(Index, 0) - 1] : null;
                if (item == null) throw Arguments.BadIndex(Index);
                return item;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _items.ToArray().GetEnumerator();
        }
    }
}
