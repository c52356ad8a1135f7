/*
 * Stand-in for Excel interop: the slicer caches of an in-memory workbook. Add makes a cache over a
 * cube field of a pivot table, with one level per pivot field of that cube field; names are
 * unique and default to "Slicer_" and the field's caption.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// The slicer caches of a workbook, by name or 1-based position.
    /// </summary>
    public class ExcelSlicerCaches : SlicerCaches
    {
        private readonly ExcelWorkbook _workbook;
        private readonly List<ExcelSlicerCache> _caches = new List<ExcelSlicerCache>();

        public ExcelSlicerCaches(ExcelWorkbook workbook)
        {
            _workbook = workbook;
        }

        public int Count
        {
            get { return _caches.Count; }
        }

        public Workbook Parent
        {
            get { return _workbook; }
        }

        internal ExcelWorkbook Workbook
        {
            get { return _workbook; }
        }

        public SlicerCache this[object Index]
        {
            get
            {
                ExcelSlicerCache cache = Index is string ? Find((string)Index)
                    : Arguments.ToInt(Index, 0) >= 1 && Arguments.ToInt(Index, 0) <= _caches.Count ? _caches[Arguments.ToInt(Index, 0) - 1] : null;
                if (cache == null) throw Arguments.BadIndex(Index);
                return cache;
            }
        }

        private ExcelSlicerCache Find(string name)
        {
            return _caches.Find(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public SlicerCache Add(object Source, object SourceField, object Name)
        {
            ExcelPivotTable table = Source as ExcelPivotTable;
            if (table == null) throw Arguments.Error("A slicer cache needs a pivot table of this workbook.");
            ExcelCubeField cubeField = ((ExcelCubeFields)table.CubeFields).Find(Arguments.ToText(SourceField));
            if (cubeField == null) throw Arguments.Error("The pivot table has no field '" + SourceField + "'.");

            string name = Arguments.ToText(Name);
            if (string.IsNullOrEmpty(name))
            {
                string stem = "Slicer_" + Regex.Replace(cubeField.Caption, "[^A-Za-z0-9_]", "_");
                name = stem;
                for (int n = 1; Find(name) != null; n++) name = stem + n;
            }
            if (Find(name) != null) throw Arguments.Error("The slicer cache '" + name + "' already exists.");

            cubeField.CreatePivotFields();
            ExcelSlicerCache cache = new ExcelSlicerCache(this, name, cubeField);
            cache.TableList.Add(table);
            _caches.Add(cache);
            return cache;
        }

        internal int IndexOf(ExcelSlicerCache cache)
        {
            return _caches.IndexOf(cache) + 1;
        }

        internal void Remove(ExcelSlicerCache cache)
        {
            _caches.Remove(cache);
        }

        /// <summary>
        /// The slicers of every cache that filters the pivot table.
        /// </summary>
        internal ExcelSlicers SlicersOf(ExcelPivotTable table)
        {
            return new ExcelSlicers(null, () => _caches.Where(c => c.TableList.Contains(table)).SelectMany(c => c.SlicerList).ToList());
        }

        public IEnumerator GetEnumerator()
        {
            return _caches.ToArray().GetEnumerator();
        }
    }
}
