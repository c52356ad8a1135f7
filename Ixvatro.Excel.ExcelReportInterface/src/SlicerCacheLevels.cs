/*
 * Adapts the interop slicer cache levels collection: lookup by index or name, count, parent cache,
 * and typed enumeration. Each access creates a new SlicerCacheLevel or SlicerCache wrapper.
 */
using System.Collections.Generic;

namespace Ixvatro.Excel.ExcelReportInterface
{
    public class SlicerCacheLevels : Ixvatro.ReportInterface.SlicerCacheLevels
    {
        private Microsoft.Office.Interop.Excel.SlicerCacheLevels _slicerCacheLevels;

        public SlicerCacheLevels(Microsoft.Office.Interop.Excel.SlicerCacheLevels slicerCacheLevels)
        {
            _slicerCacheLevels = slicerCacheLevels;
        }

        public override Ixvatro.ReportInterface.SlicerCacheLevel this[int index]
        {
            get { return new SlicerCacheLevel(_slicerCacheLevels[index]); }
        }

        public override Ixvatro.ReportInterface.SlicerCacheLevel this[string index]
        {
            get { return new SlicerCacheLevel(_slicerCacheLevels[index]); }
        }

        public override int Count
        {
            get { return _slicerCacheLevels.Count; }
        }

        public override Ixvatro.ReportInterface.SlicerCache Parent
        {
            get { return new SlicerCache(_slicerCacheLevels.Parent); }
        }

        /// <summary>
        /// Returns a generic enumerator, unlike the non-generic ones on the sibling collections.
        /// </summary>
        public override IEnumerator<Ixvatro.ReportInterface.SlicerCacheLevel> GetEnumerator()
        {
            // A missing collection yields no levels instead of throwing.
            if (_slicerCacheLevels == null)
            {
                yield break;
            }

            foreach (Microsoft.Office.Interop.Excel.SlicerCacheLevel slicerCacheLevel in _slicerCacheLevels)
            {
                yield return new SlicerCacheLevel(slicerCacheLevel);
            }
        }
    }
}
