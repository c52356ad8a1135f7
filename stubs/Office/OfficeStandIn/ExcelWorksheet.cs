/*
 * Stand-in for Excel interop: a worksheet of the in-memory Excel. It stores only the cells that
 * were written, its active cell and selection, visibility, protection, its pivot tables and list
 * objects, and raises its Activate, BeforeDoubleClick and PivotTableUpdate events. The last visible
 * sheet of a workbook can be neither hidden nor deleted, a hidden sheet cannot be activated, and
 * the cells of a protected sheet cannot be written, as in Excel.
 */
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// An in-memory worksheet.
    /// </summary>
    public class ExcelWorksheet : Worksheet
    {
        private readonly ExcelWorkbook _workbook;
        private readonly Dictionary<long, ExcelCell> _cells = new Dictionary<long, ExcelCell>();
        private readonly ExcelPivotTables _pivotTables;
        private readonly ExcelListObjects _listObjects = new ExcelListObjects();
        private readonly ExcelChartObjects _chartObjects = new ExcelChartObjects();
        private XlSheetVisibility _visible = XlSheetVisibility.xlSheetVisible;
        private string _name;
        private string _password;

        public ExcelWorksheet(ExcelWorkbook workbook, string name)
        {
            _workbook = workbook;
            _name = name;
            _pivotTables = new ExcelPivotTables(this);
            Selection = new ExcelRange(this, 1, 1, 1, 1);
        }

        internal ExcelWorkbook Workbook
        {
            get { return _workbook; }
        }

        internal ExcelApplication Application
        {
            get { return _workbook.Application; }
        }

        /// <summary>
        /// The selected range; its first cell is the active cell.
        /// </summary>
        internal ExcelRange Selection { get; set; }

        internal ExcelRange ActiveCell
        {
            get { return new ExcelRange(this, Selection.Row, Selection.Column, Selection.Row, Selection.Column); }
        }

        internal bool IsProtected
        {
            get { return _password != null; }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                ExcelWorksheet other = _workbook.Sheets.Find(value);
                if (string.IsNullOrEmpty(value) || (other != null && other != this)) throw Arguments.Error("Cannot rename a sheet to '" + value + "'.");
                _name = value;
            }
        }

        public XlSheetVisibility Visible
        {
            get { return _visible; }
            set
            {
                if (value != XlSheetVisibility.xlSheetVisible && _visible == XlSheetVisibility.xlSheetVisible && _workbook.Sheets.VisibleCount == 1)
                    throw Arguments.Error("A workbook must contain at least one visible worksheet.");
                _visible = value;
                if (value != XlSheetVisibility.xlSheetVisible && _workbook.Sheets.ActiveSheet == this)
                    _workbook.Sheets.NextVisible(this).Activate();
            }
        }

        public object Parent
        {
            get { return _workbook; }
        }

        public ListObjects ListObjects
        {
            get { return _listObjects; }
        }

        /// <summary>
        /// The embedded charts, or one of them by 1-based position.
        /// </summary>
        public object ChartObjects(object Index)
        {
            return Arguments.IsMissing(Index) ? (object)_chartObjects : _chartObjects.Item(Index);
        }

        /// <summary>
        /// The pivot tables, or one of them by name or 1-based position.
        /// </summary>
        public object PivotTables(object Index)
        {
            return Arguments.IsMissing(Index) ? (object)_pivotTables : _pivotTables.Item(Index);
        }

        internal ExcelPivotTables PivotTableList
        {
            get { return _pivotTables; }
        }

        /// <summary>
        /// The range at an address, or the range spanning two corners (addresses or ranges).
        /// </summary>
        public Range get_Range(object Cell1, object Cell2)
        {
            ExcelRange first = ToRange(Cell1);
            if (Arguments.IsMissing(Cell2)) return first;
            ExcelRange second = ToRange(Cell2);
            return new ExcelRange(this, System.Math.Min(first.Row, second.Row), System.Math.Min(first.Column, second.Column),
                System.Math.Max(first.LastRow, second.LastRow), System.Math.Max(first.LastColumn, second.LastColumn));
        }

        private ExcelRange ToRange(object cell)
        {
            ExcelRange range = cell as ExcelRange;
            if (range != null) return range;
            int row1, column1, row2, column2;
            CellAddress.Parse(Arguments.ToText(cell) ?? "", out row1, out column1, out row2, out column2);
            return new ExcelRange(this, row1, column1, row2, column2);
        }

        /// <summary>
        /// Makes this the workbook's active sheet and raises Activate and SheetActivate.
        /// </summary>
        public void Activate()
        {
            if (_visible != XlSheetVisibility.xlSheetVisible) throw Arguments.Error("Activate method of Worksheet class failed.");
            if (_workbook.Sheets.ActiveSheet == this) return;
            _workbook.Sheets.ActiveSheet = this;
            if (!Application.EnableEvents) return;
            if (ActivateEvent != null) ActivateEvent();
            Application.OnSheetActivate(this);
        }

        public void Delete()
        {
            if (_visible == XlSheetVisibility.xlSheetVisible && _workbook.Sheets.VisibleCount == 1)
                throw Arguments.Error("A workbook must contain at least one visible worksheet.");
            _workbook.Sheets.Remove(this);
        }

        public void Protect(object Password, object DrawingObjects, object Contents, object Scenarios, object UserInterfaceOnly, object AllowFormattingCells, object AllowFormattingColumns, object AllowFormattingRows, object AllowInsertingColumns, object AllowInsertingRows, object AllowInsertingHyperlinks, object AllowDeletingColumns, object AllowDeletingRows, object AllowSorting, object AllowFiltering, object AllowUsingPivotTables)
        {
            _password = Arguments.ToText(Password) ?? "";
        }

        /// <summary>
        /// Removes the protection; a wrong password is refused.
        /// </summary>
        public void Unprotect(object Password)
        {
            if (_password != null && _password != (Arguments.ToText(Password) ?? ""))
                throw Arguments.Error("The password you supplied is not correct.");
            _password = null;
        }

        public void SaveAs(string Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended, object CreateBackup, object AddToMru, object TextCodepage, object TextVisualLayout, object Local)
        {
            _workbook.SaveAs(Filename, FileFormat, Password, WriteResPassword, ReadOnlyRecommended, CreateBackup, XlSaveAsAccessMode.xlNoChange, null, AddToMru, TextCodepage, TextVisualLayout, Local);
        }

        /// <summary>
        /// The file of the sheet's background picture, or null.
        /// </summary>
        public string BackgroundPicture { get; private set; }

        public void SetBackgroundPicture(string Filename)
        {
            BackgroundPicture = Filename;
        }

        private event DocEvents_ActivateEventHandler ActivateEvent;

        event DocEvents_ActivateEventHandler DocEvents_Event.Activate
        {
            add { ActivateEvent += value; }
            remove { ActivateEvent -= value; }
        }

        public event DocEvents_BeforeDoubleClickEventHandler BeforeDoubleClick;

        public event DocEvents_PivotTableUpdateEventHandler PivotTableUpdate;

        internal void RaiseBeforeDoubleClick(ExcelRange target, ref bool cancel)
        {
            if (BeforeDoubleClick != null) BeforeDoubleClick(target, ref cancel);
        }

        internal void RaisePivotTableUpdate(ExcelPivotTable target)
        {
            if (PivotTableUpdate != null) PivotTableUpdate(target);
        }

        private readonly Dictionary<string, ExcelFormatConditions> _formatConditions = new Dictionary<string, ExcelFormatConditions>();

        /// <summary>
        /// The conditional formats of a range, kept per address.
        /// </summary>
        internal ExcelFormatConditions FormatConditions(ExcelRange range)
        {
            string address = range.get_Address(true, true, XlReferenceStyle.xlA1, false, null);
            ExcelFormatConditions conditions;
            if (!_formatConditions.TryGetValue(address, out conditions))
            {
                conditions = new ExcelFormatConditions();
                _formatConditions.Add(address, conditions);
            }
            return conditions;
        }

        /// <summary>
        /// The stored cells, in no particular order.
        /// </summary>
        internal IEnumerable<ExcelCell> Cells
        {
            get { return new List<ExcelCell>(_cells.Values); }
        }

        /// <summary>
        /// The cell at a position, stored from now on.
        /// </summary>
        internal ExcelCell Cell(int row, int column)
        {
            ExcelCell cell;
            if (!_cells.TryGetValue(Key(row, column), out cell))
            {
                cell = new ExcelCell(row, column);
                _cells.Add(Key(row, column), cell);
            }
            return cell;
        }

        internal ExcelCell FindCell(int row, int column)
        {
            ExcelCell cell;
            return _cells.TryGetValue(Key(row, column), out cell) ? cell : null;
        }

        internal void RemoveCell(ExcelCell cell)
        {
            _cells.Remove(Key(cell.Row, cell.Column));
        }

        private static long Key(int row, int column)
        {
            return (long)row * (CellAddress.MaxColumn + 1) + column;
        }
    }
}
