/*
 * Stand-in for Excel interop: the worksheets of an in-memory workbook, serving both the Sheets and
 * the Worksheets interfaces. New sheets are named Sheet1, Sheet2, ... with the next unused number,
 * become the active sheet, and go before or after a given sheet of this workbook or at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// The sheets of one workbook, in tab order.
    /// </summary>
    public class ExcelSheets : Sheets, Worksheets
    {
        private readonly ExcelWorkbook _workbook;
        private readonly List<ExcelWorksheet> _sheets = new List<ExcelWorksheet>();

        public ExcelSheets(ExcelWorkbook workbook)
        {
            _workbook = workbook;
        }

        internal ExcelWorksheet ActiveSheet { get; set; }

        public int Count
        {
            get { return _sheets.Count; }
        }

        /// <summary>
        /// Adds Count sheets (one when missing) and returns the last one added, which is active.
        /// </summary>
        public object Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            int count = Arguments.ToInt(Count, 1);
            ExcelWorksheet sheet = null;
            for (int i = 0; i < count; i++)
            {
                int index = _sheets.IndexOf(Before as ExcelWorksheet);
                if (index < 0)
                {
                    index = _sheets.IndexOf(After as ExcelWorksheet);
                    index = index < 0 ? _sheets.Count : index + 1;
                }
                sheet = new ExcelWorksheet(_workbook, NextName());
                _sheets.Insert(index, sheet);
                if (index < _sheets.Count - 1) Before = sheet;
            }
            if (sheet != null) sheet.Activate();
            return sheet;
        }

        /// <summary>
        /// Adds a sheet with the given name at the end, for a workbook being read from a file.
        /// </summary>
        internal ExcelWorksheet AddSheet(string name)
        {
            ExcelWorksheet sheet = new ExcelWorksheet(_workbook, name);
            _sheets.Add(sheet);
            if (ActiveSheet == null) ActiveSheet = sheet;
            return sheet;
        }

        private string NextName()
        {
            for (int n = 1; ; n++)
            {
                if (Find("Sheet" + n) == null) return "Sheet" + n;
            }
        }

        internal ExcelWorksheet Find(string name)
        {
            return _sheets.Find(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A sheet by name or by 1-based position.
        /// </summary>
        public object this[object Index]
        {
            get
            {
                ExcelWorksheet sheet = Index is string ? Find((string)Index)
                    : Arguments.ToInt(Index, 0) >= 1 && Arguments.ToInt(Index, 0) <= _sheets.Count ? _sheets[Arguments.ToInt(Index, 0) - 1] : null;
                if (sheet == null) throw Arguments.BadIndex(Index);
                return sheet;
            }
        }

        internal int VisibleCount
        {
            get { return _sheets.FindAll(s => s.Visible == XlSheetVisibility.xlSheetVisible).Count; }
        }

        internal ExcelWorksheet NextVisible(ExcelWorksheet except)
        {
            return _sheets.Find(s => s != except && s.Visible == XlSheetVisibility.xlSheetVisible);
        }

        internal void Remove(ExcelWorksheet sheet)
        {
            _sheets.Remove(sheet);
            if (ActiveSheet == sheet)
            {
                ActiveSheet = NextVisible(sheet);
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _sheets.ToArray().GetEnumerator();
        }
    }
}
