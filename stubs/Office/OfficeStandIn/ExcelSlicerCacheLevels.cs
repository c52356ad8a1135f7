/*
 * Stand-in for Excel interop: the levels of an in-memory slicer cache.
 */
using System;
using System.Collections;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// The levels of a slicer cache, by name or 1-based position.
    /// </summary>
    public class ExcelSlicerCacheLevels : SlicerCacheLevels
    {
        private readonly ExcelSlicerCache _cache;

        public ExcelSlicerCacheLevels(ExcelSlicerCache cache)
        {
            _cache = cache;
        }

        public int Count
        {
            get { return _cache.Levels.Count; }
        }

        public SlicerCache Parent
        {
            get { return _cache; }
        }

        public SlicerCacheLevel this[object Index]
        {
            get
            {
                ExcelSlicerCacheLevel level = Index is string ? _cache.Levels.Find(l => string.Equals(l.Name, (string)Index, StringComparison.OrdinalIgnoreCase))
                    : Arguments.ToInt(Index, 0) >= 1 && Arguments.ToInt(Index, 0) <= _cache.Levels.Count ? _cache.Levels[Arguments.ToInt(Index, 0) - 1] : null;
                if (level == null) throw Arguments.BadIndex(Index);
                return level;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _cache.Levels.ToArray().GetEnumerator();
        }
    }
}
