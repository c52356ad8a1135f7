/*
 * Stand-in for Excel interop: the slicers of an in-memory slicer cache, or the slicers of every
 * cache that filters a pivot table (to which none can be added). A slicer goes on a sheet given by
 * name or as a worksheet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// Slicers by name or 1-based position.
    /// </summary>
    public class ExcelSlicers : Slicers
    {
        private readonly ExcelSlicerCache _cache;
        private readonly Func<List<ExcelSlicer>> _slicers;

        public ExcelSlicers(ExcelSlicerCache cache, Func<List<ExcelSlicer>> slicers)
        {
            _cache = cache;
            _slicers = slicers;
        }

        public int Count
        {
            get { return _slicers().Count; }
        }

        public Slicer this[object Index]
        {
            get
            {
                List<ExcelSlicer> slicers = _slicers();
                ExcelSlicer slicer = Index is string ? slicers.Find(s => string.Equals(s.Name, (string)Index, StringComparison.OrdinalIgnoreCase))
                    : Arguments.ToInt(Index, 0) >= 1 && Arguments.ToInt(Index, 0) <= slicers.Count ? slicers[Arguments.ToInt(Index, 0) - 1] : null;
                if (slicer == null) throw Arguments.BadIndex(Index);
                return slicer;
            }
        }

        /// <summary>
        /// Adds a slicer for a level (the first when missing); the name defaults to the cache's
        /// and the caption to the cube field's.
        /// </summary>
        public Slicer Add(object SlicerDestination, object Level, object Name, object Caption, object Top, object Left, object Width, object Height)
        {
            if (_cache == null) throw Arguments.Error("Slicers are added through their slicer cache.");
            ExcelWorksheet sheet = SlicerDestination as ExcelWorksheet
                ?? (ExcelWorksheet)_cache.CubeField.Table.Sheet.Workbook.Worksheets[Arguments.ToText(SlicerDestination)];
            string levelName = Arguments.ToText(Level);
            ExcelSlicerCacheLevel level = string.IsNullOrEmpty(levelName) ? _cache.Levels[0] : (ExcelSlicerCacheLevel)_cache.SlicerCacheLevels[levelName];
            string name = Arguments.ToText(Name) ?? _cache.Name;
            if (_cache.SlicerList.Exists(s => s.Name == name)) throw Arguments.Error("The slicer '" + name + "' already exists.");

            ExcelSlicer slicer = new ExcelSlicer(_cache, sheet, level, name, Arguments.ToText(Caption) ?? _cache.CubeField.Caption)
            {
                Top = Arguments.IsMissing(Top) ? 0 : Convert.ToDouble(Top),
                Left = Arguments.IsMissing(Left) ? 0 : Convert.ToDouble(Left),
                Width = Arguments.IsMissing(Width) ? 144 : Convert.ToDouble(Width),
                Height = Arguments.IsMissing(Height) ? 200 : Convert.ToDouble(Height)
            };
            _cache.SlicerList.Add(slicer);
            return slicer;
        }

        public IEnumerator GetEnumerator()
        {
            return _slicers().ToArray().GetEnumerator();
        }
    }
}
