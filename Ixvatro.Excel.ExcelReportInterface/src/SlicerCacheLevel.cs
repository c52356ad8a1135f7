/*
 * Wraps one level of a slicer cache: its name, ordinal, item count, cross-filter type and sort
 * order, its items as a SlicerItems adapter, and its parent cache. Enums go through EnumMapper in
 * both directions, as on SlicerCache. No member checks for a missing level.
 */
namespace Ixvatro.Excel.ExcelReportInterface
{
    public class SlicerCacheLevel : Ixvatro.ReportInterface.SlicerCacheLevel
    {
        private Microsoft.Office.Interop.Excel.SlicerCacheLevel _slicerCacheLevel;
        
        public SlicerCacheLevel(Microsoft.Office.Interop.Excel.SlicerCacheLevel slicerCacheLevel)
        {
            _slicerCacheLevel = slicerCacheLevel;
        }

        public override int Count
        {
            get { return _slicerCacheLevel.Count; }
        }

        public override ReportInterface.SlicerCrossFilterType CrossFilterType
        {
            get
            {
                return EnumMapper.XlSlicerCrossFilterTypeToSlicerCrossFilterType(_slicerCacheLevel.CrossFilterType);
            }
            set
            {
                _slicerCacheLevel.CrossFilterType = EnumMapper.SlicerCrossFilterTypeToXlSlicerCrossFilterType(value);
            }
        }

        public override string Name
        {
            get { return _slicerCacheLevel.Name; }
        }

        /// <summary>
        /// Gives the level's place in the cache's hierarchy of levels.
        /// </summary>
        public override int Ordinal
        {
            get { return _slicerCacheLevel.Ordinal; }
        }

        /// <summary>
        /// Each read builds a new SlicerCache adapter around the owning cache.
        /// </summary>
        public override ReportInterface.SlicerCache Parent
        {
            get { return new SlicerCache(_slicerCacheLevel.Parent); }
        }

        /// <summary>
        /// Lists only this level's items, wrapped anew on each read; SlicerItem.Parent leads back
        /// to the cache, not to the level.
        /// </summary>
        public override ReportInterface.SlicerItems SlicerItems
        {
            get { return new SlicerItems(_slicerCacheLevel.SlicerItems); }
        }

        public override ReportInterface.SlicerSort SortItems
        {
            get 
            {
                return EnumMapper.XlSlicerSortToSlicerSort(_slicerCacheLevel.SortItems);
            }
            set
            {
                _slicerCacheLevel.SortItems = EnumMapper.SlicerSortToXlSlicerSort(value);
            }
        }

        /// <summary>
        /// Read-only here, unlike the settable list on SlicerCache itself.
        /// </summary>
        public override object VisibleSlicerItemsList
        {
            get { return _slicerCacheLevel.VisibleSlicerItemsList; }
        }
    }
}
