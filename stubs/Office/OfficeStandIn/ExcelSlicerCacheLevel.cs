/*
 * Stand-in for Excel interop: a level of an in-memory slicer cache, over one pivot field of the
 * cache's cube field; its slicer items are that field's items.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// A slicer cache level.
    /// </summary>
    public class ExcelSlicerCacheLevel : SlicerCacheLevel
    {
        private readonly ExcelSlicerCache _cache;
        private readonly ExcelPivotField _field;

        public ExcelSlicerCacheLevel(ExcelSlicerCache cache, ExcelPivotField field, int ordinal)
        {
            _cache = cache;
            _field = field;
            Ordinal = ordinal;
            CrossFilterType = XlSlicerCrossFilterType.xlSlicerCrossFilterShowItemsWithDataAtTop;
            SortItems = XlSlicerSort.xlSlicerSortAscending;
        }

        internal List<ExcelPivotItem> Items
        {
            get { return ((ExcelPivotItems)_field.PivotItems(null)).Cast<ExcelPivotItem>().ToList(); }
        }

        public string Name
        {
            get { return _field.Name; }
        }

        public int Ordinal { get; private set; }

        public int Count
        {
            get { return Items.Count; }
        }

        public object VisibleSlicerItemsList
        {
            get { return Items.Where(i => i.Visible).Select(i => (object)i.Name).ToArray(); }
        }

        public XlSlicerCrossFilterType CrossFilterType { get; set; }

        public XlSlicerSort SortItems { get; set; }

        public SlicerCache Parent
        {
            get { return _cache; }
        }

        public SlicerItems SlicerItems
        {
            get { return new ExcelSlicerItems(_cache, Items.Select(i => new ExcelSlicerItem(_cache, i)).ToList()); }
        }
    }
}
