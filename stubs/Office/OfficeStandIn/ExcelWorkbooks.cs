/*
 * Stand-in for Excel interop: the open workbooks of the in-memory Excel. Add makes a new
 * workbook, Open reads a workbook file this stand-in saved (any other existing file opens as an
 * empty workbook named after it), and the last workbook added, opened or activated is the active
 * one.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// The open workbooks, in the order they were opened.
    /// </summary>
    public class ExcelWorkbooks : Workbooks
    {
        private readonly ExcelApplication _application;
        private readonly List<ExcelWorkbook> _workbooks = new List<ExcelWorkbook>();
        private int _created;

        public ExcelWorkbooks(ExcelApplication application)
        {
            _application = application;
        }

        internal ExcelWorkbook Active { get; private set; }

        public int Count
        {
            get { return _workbooks.Count; }
        }

        /// <summary>
        /// Creates a workbook with one sheet (Book1, Book2, ...), makes it active and raises
        /// NewWorkbook.
        /// </summary>
        public ExcelWorkbook Add(object Template = null)
        {
            ExcelWorkbook workbook = new ExcelWorkbook(_application, "Book" + (++_created));
            workbook.Worksheets.Add();
            _workbooks.Add(workbook);
            _application.OnNewWorkbook(workbook);
            Activate(workbook);
            return workbook;
        }

        /// <summary>
        /// Opens a workbook file; a workbook already open under that name is only activated. A
        /// file that does not exist is an error, as in Excel.
        /// </summary>
        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable, object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            string fullName = Path.GetFullPath(Filename);
            foreach (ExcelWorkbook open in _workbooks)
            {
                if (string.Equals(open.FullName, fullName, System.StringComparison.OrdinalIgnoreCase))
                {
                    Activate(open);
                    return open;
                }
            }
            if (!File.Exists(fullName)) throw Arguments.Error("'" + Filename + "' could not be found.");

            ExcelWorkbook workbook = new ExcelWorkbook(_application, Path.GetFileName(fullName));
            workbook.Load(fullName);
            _workbooks.Add(workbook);
            _application.OnWorkbookOpen(workbook);
            Activate(workbook);
            return workbook;
        }

        /// <summary>
        /// Makes the workbook the active one and raises WorkbookActivate.
        /// </summary>
        public void Activate(ExcelWorkbook workbook)
        {
            Active = workbook;
            _application.OnWorkbookActivate(workbook);
        }

        internal void Remove(ExcelWorkbook workbook)
        {
            _workbooks.Remove(workbook);
            if (Active == workbook) Active = _workbooks.Count == 0 ? null : _workbooks[_workbooks.Count - 1];
        }

        public IEnumerator GetEnumerator()
        {
            return _workbooks.ToArray().GetEnumerator();
        }
    }
}
