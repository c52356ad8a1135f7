/*
 * Stand-in for Excel interop: a rectangular range of an in-memory worksheet. Reading Value2 gives
 * the cell's value (an array for several cells); writing it or Formula stores text or numbers in
 * every cell and raises SheetChange. Formulas are kept as text and never calculated. Item, Offset
 * and Address work as in Excel; PivotTable and PivotCell find the pivot table over the first cell,
 * and fail when there is none, as in Excel.
 */
using System;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// An in-memory range: a sheet and its first and last row and column.
    /// </summary>
    public class ExcelRange : Range
    {
        private const double ColumnWidth = 48.0;
        private const double RowHeight = 15.0;

        public ExcelRange(ExcelWorksheet sheet, int row1, int column1, int row2, int column2)
        {
            if (row1 < 1 || column1 < 1 || row2 > CellAddress.MaxRow || column2 > CellAddress.MaxColumn)
                throw Arguments.Error("The range lies outside the sheet.");
            Sheet = sheet;
            Row = row1;
            Column = column1;
            LastRow = row2;
            LastColumn = column2;
        }

        internal ExcelWorksheet Sheet { get; private set; }

        public int Row { get; private set; }

        public int Column { get; private set; }

        internal int LastRow { get; private set; }

        internal int LastColumn { get; private set; }

        internal bool Contains(int row, int column)
        {
            return row >= Row && row <= LastRow && column >= Column && column <= LastColumn;
        }

        public Worksheet Worksheet
        {
            get { return Sheet; }
        }

        public Range Cells
        {
            get { return this; }
        }

        public object Left
        {
            get { return (Column - 1) * ColumnWidth; }
        }

        public object Top
        {
            get { return (Row - 1) * RowHeight; }
        }

        public object Value2
        {
            get { return Read(cell => cell.Value); }
            set { Write(value, false); }
        }

        /// <summary>
        /// The formula of a cell, or its constant as text ("" when empty).
        /// </summary>
        public object Formula
        {
            get { return Read(cell => cell.Formula ?? Convert.ToString(cell.Value, System.Globalization.CultureInfo.InvariantCulture)) ?? ""; }
            set { Write(value, true); }
        }

        private object Read(Func<ExcelCell, object> read)
        {
            if (Row == LastRow && Column == LastColumn)
            {
                ExcelCell cell = Sheet.FindCell(Row, Column);
                return cell == null ? null : read(cell);
            }
            object[,] values = (object[,])Array.CreateInstance(typeof(object), new[] { LastRow - Row + 1, LastColumn - Column + 1 }, new[] { 1, 1 });
            foreach (ExcelCell cell in Sheet.Cells)
            {
                if (Contains(cell.Row, cell.Column)) values[cell.Row - Row + 1, cell.Column - Column + 1] = read(cell);
            }
            return values;
        }

        /// <summary>
        /// Writes one value into every cell, or an array cell by cell. Text that starts with '='
        /// written as a formula is kept as the formula.
        /// </summary>
        private void Write(object value, bool asFormula)
        {
            if (Sheet.IsProtected) throw Arguments.Error("The cell is on a protected sheet.");
            object[,] values = value as object[,];
            for (int row = Row; row <= LastRow; row++)
            {
                for (int column = Column; column <= LastColumn; column++)
                {
                    object cellValue = values == null ? value
                        : values[values.GetLowerBound(0) + row - Row, values.GetLowerBound(1) + column - Column];
                    Store(row, column, cellValue, asFormula);
                }
            }
            Sheet.Workbook.Saved = false;
            Sheet.Application.OnSheetChange(Sheet, this);
        }

        private void Store(int row, int column, object value, bool asFormula)
        {
            if (value == null || (value is string && ((string)value).Length == 0))
            {
                ExcelCell empty = Sheet.FindCell(row, column);
                if (empty != null) Sheet.RemoveCell(empty);
                return;
            }
            ExcelCell cell = Sheet.Cell(row, column);
            string text = value as string;
            if (asFormula && text != null && text.StartsWith("="))
            {
                cell.Formula = text;
                cell.Value = null;
                return;
            }
            cell.Formula = null;
            cell.Value = value is string || value is bool ? value : Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public object ClearContents()
        {
            if (Sheet.IsProtected) throw Arguments.Error("The cell is on a protected sheet.");
            foreach (ExcelCell cell in Sheet.Cells)
            {
                if (Contains(cell.Row, cell.Column)) Sheet.RemoveCell(cell);
            }
            Sheet.Workbook.Saved = false;
            Sheet.Application.OnSheetChange(Sheet, this);
            return true;
        }

        /// <summary>
        /// With one index, the n-th cell counted across the rows of the range, or the cell at an
        /// address relative to the range's first cell; with two, the cell at that row and column
        /// of the range.
        /// </summary>
        public object get_Item(object RowIndex, object ColumnIndex)
        {
            int row, column;
            if (RowIndex is string)
            {
                int row2, column2;
                CellAddress.Parse((string)RowIndex, out row, out column, out row2, out column2);
                return new ExcelRange(Sheet, Row + row - 1, Column + column - 1, Row + row2 - 1, Column + column2 - 1);
            }
            if (Arguments.IsMissing(ColumnIndex))
            {
                int width = LastColumn - Column + 1;
                int index = Arguments.ToInt(RowIndex, 1) - 1;
                row = Row + index / width;
                column = Column + index % width;
            }
            else
            {
                row = Row + Arguments.ToInt(RowIndex, 1) - 1;
                column = Column + Arguments.ToInt(ColumnIndex, 1) - 1;
            }
            return new ExcelRange(Sheet, row, column, row, column);
        }

        public Range get_Offset(object RowOffset, object ColumnOffset)
        {
            int rows = Arguments.ToInt(RowOffset, 0), columns = Arguments.ToInt(ColumnOffset, 0);
            return new ExcelRange(Sheet, Row + rows, Column + columns, LastRow + rows, LastColumn + columns);
        }

        /// <summary>
        /// The address in A1 or R1C1 style; External adds the workbook and sheet, and relative
        /// R1C1 parts count from RelativeTo (a range or an address), or from A1.
        /// </summary>
        public string get_Address(object RowAbsolute, object ColumnAbsolute, XlReferenceStyle ReferenceStyle, object External, object RelativeTo)
        {
            bool rowAbsolute = Arguments.ToBool(RowAbsolute, true), columnAbsolute = Arguments.ToBool(ColumnAbsolute, true);
            bool external = External is bool ? (bool)External : string.Equals(Arguments.ToText(External), "true", StringComparison.OrdinalIgnoreCase);
            ExcelRange from = RelativeTo as ExcelRange ?? (RelativeTo is string && ((string)RelativeTo).Length > 0 ? (ExcelRange)Sheet.get_Range(RelativeTo, null) : null);
            int fromRow = from == null ? 1 : from.Row, fromColumn = from == null ? 1 : from.Column;

            Func<int, int, string> corner = (r, c) => ReferenceStyle == XlReferenceStyle.xlR1C1
                ? CellAddress.R1C1(r, c, rowAbsolute, columnAbsolute, fromRow, fromColumn)
                : CellAddress.A1(r, c, rowAbsolute, columnAbsolute);
            string address = corner(Row, Column);
            if (LastRow != Row || LastColumn != Column) address += ":" + corner(LastRow, LastColumn);
            return external ? "[" + Sheet.Workbook.Name + "]" + Sheet.Name + "!" + address : address;
        }

        /// <summary>
        /// Activates the sheet, selects the range and raises SheetSelectionChange.
        /// </summary>
        public object Select()
        {
            Sheet.Workbook.Activate();
            Sheet.Activate();
            Sheet.Selection = this;
            Sheet.Application.OnSheetSelectionChange(Sheet, this);
            return true;
        }

        public PivotTable PivotTable
        {
            get
            {
                ExcelPivotTable table = Sheet.PivotTableList.At(Row, Column);
                if (table == null) throw Arguments.Error("Unable to get the PivotTable property of the Range class.");
                return table;
            }
        }

        public PivotCell PivotCell
        {
            get { return ((ExcelPivotTable)PivotTable).CellAt(Row, Column); }
        }

        public FormatConditions FormatConditions
        {
            get { return Sheet.FormatConditions(this); }
        }

        /// <summary>
        /// Two ranges are equal when they cover the same cells of the same sheet.
        /// </summary>
        public override bool Equals(object obj)
        {
            ExcelRange other = obj as ExcelRange;
            return other != null && other.Sheet == Sheet && other.Row == Row && other.Column == Column && other.LastRow == LastRow && other.LastColumn == LastColumn;
        }

        public override int GetHashCode()
        {
            return Sheet.GetHashCode() ^ (Row * 31 + Column) ^ (LastRow * 17 + LastColumn) << 8;
        }
    }
}
