/*
 * Stand-in for Excel interop: the pivot caches of an in-memory workbook. Create makes a cache over
 * a workbook connection, or over a connection string when given text.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// The pivot caches of a workbook, by 1-based index.
    /// </summary>
    public class ExcelPivotCaches : PivotCaches
    {
        private readonly ExcelWorkbook _workbook;
        private readonly List<ExcelPivotCache> _caches = new List<ExcelPivotCache>();

        public ExcelPivotCaches(ExcelWorkbook workbook)
        {
            _workbook = workbook;
        }

        public int Count
        {
            get { return _caches.Count; }
        }

        public PivotCache Create(XlPivotTableSourceType SourceType, object SourceData, object Version)
        {
            ExcelWorkbookConnection connection = SourceData as ExcelWorkbookConnection;
            if (connection == null)
            {
                connection = ((ExcelConnections)_workbook.Connections).Add("Connection" + (_caches.Count + 1), "", Arguments.ToText(SourceData), null, XlCmdType.xlCmdDefault);
            }
            ExcelPivotCache cache = new ExcelPivotCache(_workbook, this, connection, SourceType);
            _caches.Add(cache);
            return cache;
        }

        internal int IndexOf(ExcelPivotCache cache)
        {
            return _caches.IndexOf(cache) + 1;
        }

        internal ExcelPivotCache this[int index]
        {
            get
            {
                if (index < 1 || index > _caches.Count) throw Arguments.BadIndex(index);
                return _caches[index - 1];
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _caches.ToArray().GetEnumerator();
        }
    }
}
