/*
 * Wraps a slicer cache, the shared filter state behind one or more slicers, and links it to the
 * rest of the adapter tree. Levels lead to SlicerCacheLevel and then SlicerItem, while Parent,
 * PivotTables, Slicers and WorkbookConnection each return a new adapter on every read.
 * Cross-filter type, sort order and source type pass through EnumMapper, converting in both
 * directions where a setter exists. No member checks for a missing cache, so every call reaches
 * the wrapped object directly.
 */
namespace Ixvatro.Excel.ExcelReportInterface
{
    public class SlicerCache : Ixvatro.ReportInterface.SlicerCache
    {
        private Microsoft.Office.Interop.Excel.SlicerCache _slicerCache;

        public SlicerCache(Microsoft.Office.Interop.Excel.SlicerCache slicerCache)
        {
            _slicerCache = slicerCache;
        }

        /// <summary>
        /// Clears the manual item selection so all items pass the filter again.
        /// </summary>
        public override void ClearManualFilter()
        {
             _slicerCache.ClearManualFilter();
        }

        /// <summary>
        /// After Delete the cache is gone from the workbook, so this adapter and any adapters
        /// obtained from it no longer refer to a live cache.
        /// </summary>
        public override void Delete()
        {
            _slicerCache.Delete();
        }

        public override int Index
        {
            get { return _slicerCache.Index; }
        }

        public override ReportInterface.SlicerCrossFilterType CrossFilterType
        {
            get 
            { 
                return EnumMapper.XlSlicerCrossFilterTypeToSlicerCrossFilterType(_slicerCache.CrossFilterType);
            }
            set
            {
                _slicerCache.CrossFilterType = EnumMapper.SlicerCrossFilterTypeToXlSlicerCrossFilterType(value);
            }
        }

        public override string Name
        {
            get
            {
                return _slicerCache.Name;
            }

            set
            {
                _slicerCache.Name = value;
            }
        }

        /// <summary>
        /// Returns the owning slicer-cache collection, wrapped anew on each read.
        /// </summary>
        public override ReportInterface.SlicerCaches Parent
        {
            get { return new SlicerCaches(_slicerCache.Parent); }
        }

        public override ReportInterface.SlicerPivotTables PivotTables 
        {
            get 
            {
                return new SlicerPivotTables(_slicerCache.PivotTables);
            }
        }

        public override bool ShowAllItems
        {
            get
            {
                return _slicerCache.ShowAllItems;
            }
            set
            {
                _slicerCache.ShowAllItems = value;
            }
        }

        public override ReportInterface.SlicerCacheLevels SlicerCacheLevels
        {
            get 
            {
                return new SlicerCacheLevels(_slicerCache.SlicerCacheLevels);
            }
        }

        public override ReportInterface.Slicers Slicers
        {
            get 
            {
                return new Slicers(_slicerCache.Slicers);
            }
        }

        /// <summary>
        /// Reads and writes both convert through EnumMapper, so a value read here can be written
        /// back unchanged.
        /// </summary>
        public override ReportInterface.SlicerSort SortItems
        {
            get 
            {
                return EnumMapper.XlSlicerSortToSlicerSort(_slicerCache.SortItems);
            }
            set
            {
                _slicerCache.SortItems = EnumMapper.SlicerSortToXlSlicerSort(value);
            }
        }

        public override bool SortUsingCustomLists
        {
            get
            {
                return _slicerCache.SortUsingCustomLists;
            }
            set
            {
                _slicerCache.SortUsingCustomLists = value;
            }
        }

        public override string SourceName
        {
            get { return _slicerCache.SourceName; }
        }

        /// <summary>
        /// Read-only source type, mapped through EnumMapper.
        /// </summary>
        public override ReportInterface.PivotTableSourceType SourceType
        {
            get { return EnumMapper.XlSourceTypeToSourceType(_slicerCache.SourceType); }
        }

        /// <summary>
        /// No conversion happens here; the value goes to and from the spreadsheet as it is.
        /// </summary>
        public override object VisibleSlicerItemsList
        {
            get
            {
                return _slicerCache.VisibleSlicerItemsList;
            }
            set
            {
                _slicerCache.VisibleSlicerItemsList = value;
            }
        }

        /// <summary>
        /// Each read wraps the cache's workbook connection in a new adapter.
        /// </summary>
        public override ReportInterface.WorkbookConnection WorkbookConnection
        {
            get
            {
                return new WorkbookConnection(_slicerCache.WorkbookConnection);
            }
        }
    }
}
