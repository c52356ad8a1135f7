/*
 * Stand-in for Excel interop: what one cell of an in-memory pivot table shows: its kind, its field
 * or data field, its item, the row and column items it stands at and the lines through it. Asking
 * for a part the cell does not have fails, as in Excel.
 */
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// A cell of a pivot table, as the table lays it out.
    /// </summary>
    public class ExcelPivotCell : PivotCell
    {
        internal XlPivotCellType Type;
        internal ExcelPivotField Field;
        internal ExcelPivotField Data;
        internal ExcelPivotItem Item;
        internal ExcelPivotLine RowLine;
        internal ExcelPivotLine ColumnLine;
        internal readonly List<ExcelPivotItem> Rows = new List<ExcelPivotItem>();
        internal readonly List<ExcelPivotItem> Columns = new List<ExcelPivotItem>();

        public XlPivotCellType PivotCellType
        {
            get { return Type; }
        }

        public PivotField PivotField
        {
            get { return Field ?? (PivotField)Fail("PivotField"); }
        }

        public PivotField DataField
        {
            get { return Data ?? (PivotField)Fail("DataField"); }
        }

        public PivotItem PivotItem
        {
            get { return Item ?? (PivotItem)Fail("PivotItem"); }
        }

        public PivotItemList RowItems
        {
            get { return new ExcelPivotItemList(Rows); }
        }

        public PivotItemList ColumnItems
        {
            get { return new ExcelPivotItemList(Columns); }
        }

        public PivotLine PivotRowLine
        {
            get { return RowLine ?? (PivotLine)Fail("PivotRowLine"); }
        }

        public PivotLine PivotColumnLine
        {
            get { return ColumnLine ?? (PivotLine)Fail("PivotColumnLine"); }
        }

        private static object Fail(string property)
        {
            throw Arguments.Error("Unable to get the " + property + " property of the PivotCell class.");
        }
    }
}
