/*
 * Stand-in for Excel interop: the pivot tables an in-memory slicer cache filters.
 */
using System;
using System.Collections;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// The filtered pivot tables, by name or 1-based position.
    /// </summary>
    public class ExcelSlicerPivotTables : SlicerPivotTables
    {
        private readonly ExcelSlicerCache _cache;

        public ExcelSlicerPivotTables(ExcelSlicerCache cache)
        {
            _cache = cache;
        }

        public int Count
        {
            get { return _cache.TableList.Count; }
        }

        public SlicerCache Parent
        {
            get { return _cache; }
        }

        public PivotTable this[object Index]
        {
            get
            {
                ExcelPivotTable table = Index is ExcelPivotTable ? (ExcelPivotTable)Index
                    : Index is string ? _cache.TableList.Find(t => string.Equals(t.Name, (string)Index, StringComparison.OrdinalIgnoreCase))
                    : Arguments.ToInt(Index, 0) >= 1 && Arguments.ToInt(Index, 0) <= _cache.TableList.Count ? _cache.TableList[Arguments.ToInt(Index, 0) - 1] : null;
                if (table == null || !_cache.TableList.Contains(table)) throw Arguments.BadIndex(Index);
                return table;
            }
        }

        /// <summary>
        /// The table must hold the cache's cube field.
        /// </summary>
        public void AddPivotTable(PivotTable PivotTable)
        {
            ExcelPivotTable table = (ExcelPivotTable)PivotTable;
            if (((ExcelCubeFields)table.CubeFields).Find(_cache.SourceName) == null)
                throw Arguments.Error("The pivot table has no field '" + _cache.SourceName + "'.");
            if (!_cache.TableList.Contains(table)) _cache.TableList.Add(table);
        }

        public void RemovePivotTable(object PivotTable)
        {
            _cache.TableList.Remove((ExcelPivotTable)this[PivotTable]);
        }

        public IEnumerator GetEnumerator()
        {
            return _cache.TableList.ToArray().GetEnumerator();
        }
    }
}
