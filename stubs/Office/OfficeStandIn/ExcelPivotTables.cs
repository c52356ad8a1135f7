/*
 * Stand-in for Excel interop: the pivot tables of an in-memory worksheet. Names are unique on the
 * sheet; a table found by name or 1-based position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// The pivot tables of a sheet.
    /// </summary>
    public class ExcelPivotTables : PivotTables
    {
        /// <summary>
        /// Keeps the sheet's pivot tables in creation order. Create gives an unnamed table the
        /// first free PivotTableN name and rejects a name already used, ignoring case. Item finds a
        /// table by name or 1-based position, and At finds the table whose range, page fields
        /// included, covers a cell.
        /// </summary>
        private readonly ExcelWorksheet _sheet;
        private readonly List<ExcelPivotTable> _tables = new List<ExcelPivotTable>();

        public ExcelPivotTables(ExcelWorksheet sheet)
        {
            _sheet = sheet;
        }

        public int Count
        {
            get { return _tables.Count; }
        }

        public PivotTable Add(PivotCache PivotCache, object TableDestination, object TableName, object ReadData, object DefaultVersion)
        {
            return PivotCache.CreatePivotTable(TableDestination, TableName, ReadData, DefaultVersion);
        }

        internal ExcelPivotTable Create(ExcelPivotCache cache, ExcelRange destination, string name, XlPivotTableVersionList version)
        {
            if (string.IsNullOrEmpty(name))
            {
                for (int n = 1; ; n++)
                {
                    name = "PivotTable" + n;
                    if (Find(name) == null) break;
                }
            }
            if (Find(name) != null) throw Arguments.Error("A PivotTable named '" + name + "' already exists.");

            ExcelPivotTable table = new ExcelPivotTable(_sheet, cache, destination.Row, destination.Column, name, version);
            _tables.Add(table);
            return table;
        }

        private ExcelPivotTable Find(string name)
        {
            return _tables.Find(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public PivotTable Item(object Index)
        {
            ExcelPivotTable table = Index is string ? Find((string)Index)
                : Arguments.ToInt(Index, 0) >= 1 && Arguments.ToInt(Index, 0) <= _tables.Count ? _tables[Arguments.ToInt(Index, 0) - 1] : null;
            if (table == null) throw Arguments.BadIndex(Index);
            return table;
        }

        /// <summary>
        /// The pivot table covering a cell, page fields included, or null.
        /// </summary>
        internal ExcelPivotTable At(int row, int column)
        {
            return _tables.Find(t => ((ExcelRange)t.TableRange2).Contains(row, column));
        }

        public IEnumerator GetEnumerator()
        {
            return _tables.ToArray().GetEnumerator();
        }
    }
}
