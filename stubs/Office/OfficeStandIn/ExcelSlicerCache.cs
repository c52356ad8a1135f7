/*
 * Stand-in for Excel interop: a slicer cache of the in-memory Excel over a cube field. Selecting
 * slicer items (VisibleSlicerItemsList, or ClearManualFilter for all) shows exactly those items in
 * the matching field of every pivot table the cache filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// A slicer cache.
    /// </summary>
    public class ExcelSlicerCache : SlicerCache
    {
        private readonly ExcelSlicerCaches _caches;
        private readonly ExcelCubeField _cubeField;
        private readonly List<ExcelSlicerCacheLevel> _levels;
        internal readonly List<ExcelPivotTable> TableList = new List<ExcelPivotTable>();
        internal readonly List<ExcelSlicer> SlicerList = new List<ExcelSlicer>();

        public ExcelSlicerCache(ExcelSlicerCaches caches, string name, ExcelCubeField cubeField)
        {
            _caches = caches;
            _cubeField = cubeField;
            Name = name;
            CrossFilterType = XlSlicerCrossFilterType.xlSlicerCrossFilterShowItemsWithDataAtTop;
            SortItems = XlSlicerSort.xlSlicerSortAscending;
            ShowAllItems = true;
            SortUsingCustomLists = true;
            _levels = cubeField.Fields.Select((f, i) => new ExcelSlicerCacheLevel(this, f, i + 1)).ToList();
        }

        internal ExcelCubeField CubeField
        {
            get { return _cubeField; }
        }

        internal List<ExcelSlicerCacheLevel> Levels
        {
            get { return _levels; }
        }

        public string Name { get; set; }

        public int Index
        {
            get { return _caches.IndexOf(this); }
        }

        public XlSlicerCrossFilterType CrossFilterType { get; set; }

        public XlSlicerSort SortItems { get; set; }

        public bool ShowAllItems { get; set; }

        public bool SortUsingCustomLists { get; set; }

        public string SourceName
        {
            get { return _cubeField.Name; }
        }

        public XlPivotTableSourceType SourceType
        {
            get { return XlPivotTableSourceType.xlExternal; }
        }

        public SlicerCaches Parent
        {
            get { return _caches; }
        }

        public SlicerPivotTables PivotTables
        {
            get { return new ExcelSlicerPivotTables(this); }
        }

        public SlicerCacheLevels SlicerCacheLevels
        {
            get { return new ExcelSlicerCacheLevels(this); }
        }

        public Slicers Slicers
        {
            get { return new ExcelSlicers(this, () => SlicerList); }
        }

        public WorkbookConnection WorkbookConnection
        {
            get { return _cubeField.Table.PivotCache().WorkbookConnection; }
        }

        /// <summary>
        /// The unique names of the selected items of every level; setting it selects exactly
        /// those items.
        /// </summary>
        public object VisibleSlicerItemsList
        {
            get { return _levels.SelectMany(l => l.Items).Where(i => i.Visible).Select(i => (object)i.Name).ToArray(); }
            set
            {
                HashSet<string> selected = new HashSet<string>(((Array)value).Cast<object>().Select(Convert.ToString));
                Filter(item => selected.Contains(item.Name));
            }
        }

        public void ClearManualFilter()
        {
            Filter(item => true);
        }

        private void Filter(Func<ExcelPivotItem, bool> selected)
        {
            foreach (ExcelSlicerCacheLevel level in _levels)
            {
                foreach (ExcelPivotItem item in level.Items) item.Visible = selected(item);
            }
            foreach (ExcelPivotTable table in TableList)
            {
                ExcelCubeField cubeField = ((ExcelCubeFields)table.CubeFields).Find(_cubeField.Name);
                if (cubeField == null) continue;
                foreach (ExcelPivotField field in cubeField.Fields)
                {
                    foreach (ExcelPivotItem item in ((ExcelPivotItems)field.PivotItems(null)).Cast<ExcelPivotItem>()) item.Visible = selected(item);
                }
                table.Changed();
            }
        }

        /// <summary>
        /// Deletes the cache with its slicers.
        /// </summary>
        public void Delete()
        {
            SlicerList.Clear();
            _caches.Remove(this);
        }
    }
}
