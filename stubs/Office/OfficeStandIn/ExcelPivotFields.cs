/*
 * Stand-in for Excel interop: a list of pivot fields of the in-memory Excel (of a table, of one of
 * its areas, or of a cube field), read afresh from its owner on each call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// Pivot fields by name or 1-based position.
    /// </summary>
    public class ExcelPivotFields : PivotFields
    {
        private readonly Func<List<ExcelPivotField>> _fields;

        public ExcelPivotFields(Func<List<ExcelPivotField>> fields)
        {
            _fields = fields;
        }

        public int Count
        {
            get { return _fields().Count; }
        }

        public object Item(object Index)
        {
            List<ExcelPivotField> fields = _fields();
            ExcelPivotField field = Index is string ? fields.Find(f => string.Equals(f.Name, (string)Index, StringComparison.OrdinalIgnoreCase))
                : Arguments.ToInt(Index, 0) >= 1 && Arguments.ToInt(Index, 0) <= fields.Count ? fields[Arguments.ToInt(Index, 0) - 1] : null;
            if (field == null) throw Arguments.BadIndex(Index);
            return field;
        }

        [System.Runtime.CompilerServices.IndexerName("_Default")]
        public PivotField this[object Index]
        {
            get { return (PivotField)Item(Index); }
        }

        public IEnumerator GetEnumerator()
        {
            return _fields().ToArray().GetEnumerator();
        }
    }
}
