/*
 * Wraps a spreadsheet range so report code can read and write cell text and formulas, get its
 * position, move by offset, select, clear it, and reach the owning sheet, pivot cell, pivot table
 * and conditional formats. Members that return other objects build a new adapter on each call.
 * Without a wrapped range, most members return -1 or null and setters do nothing; only Cells
 * throws. ExcelRange lets other adapters in the assembly reach the interop range.
 */
using System.Reflection;

namespace Ixvatro.Excel.ExcelReportInterface
{
    using Excel = Microsoft.Office.Interop.Excel;

    public class Range : Ixvatro.ReportInterface.Range
    {
        private Excel.Range _range;

        public Range(Excel.Range range)
        {
            _range = range;
        }

        internal Microsoft.Office.Interop.Excel.Range ExcelRange { get { return _range; } }

        /// <summary>
        /// An argument that is not a range sets the field to null. Returns this for chaining.
        /// </summary>
        public sealed override ReportInterface.Range Initialize(object range)
        {
            _range = range as Excel.Range;

            return this;
        }

        public override ReportInterface.PivotCell PivotCell
        {
            get
            {
                if (_range == null) return null;
                return new PivotCell(_range.PivotCell);
            }
        }

        public override ReportInterface.PivotTable PivotTable
        {
            get
            {
                if (_range == null) return null;
                return new PivotTable(_range.PivotTable);
            }
        }

        public override double Left
        {
            get
            {
                if (_range == null) return -1;
                // The interop Left and Top are untyped, so they are cast to double here.
                return (double)_range.Left;
            }
        }

        public override double Top
        {
            get
            {
                if (_range == null) return -1;
                return (double)_range.Top;
            }
        }

        /// <summary>
        /// The column argument is Missing.Value, so the index counts cells through the range in
        /// order; Item(1) is the top-left cell.
        /// </summary>
        public override ReportInterface.Range Item(int index)
        {
            if (_range == null) return null;
            return new Range(_range.get_Item(index, Missing.Value) as Excel.Range);
        }

        public override ReportInterface.Range Item(string index)
        {
            if (_range == null) return null;
            return new Range(_range.get_Item(index, Missing.Value) as Excel.Range);
        }

        public override void Select()
        {
            if (_range == null) return;
            _range.Select();
        }

        public override string Value
        {
            get
            {
                if (_range == null) return null;
                // Value2 is cast with as, so only text comes back; a number, date or empty cell
                // reads as null.
                return _range.Value2 as string;
            }
            set
            {
                if (_range != null)
                {
                    _range.Value2 = value;
                }
            }
        }

        public override ReportInterface.Worksheet Worksheet
        {
            get
            {
                if (_range == null) return null;
                return new Worksheet(_range.Worksheet);
            }
        }

        public override ReportInterface.FormatConditions FormatConditions
        {
            get
            {
                if (_range == null) return null;
                return new FormatConditions(_range.FormatConditions);
            }
        }

        public override ReportInterface.Range GetOffset(int rowOffset, int columnOffset)
        {
            if (_range == null) return null;
            // Offsets are relative to the range: for cell A1, GetOffset(1, 2) returns C2, and
            // negative values move up or left.
            return new Range(_range.get_Offset(rowOffset, columnOffset));
        }

        public override void ClearContents()
        {
            if (_range != null)
            {
                _range.ClearContents();
            }
        }

        public override string GetAddress(bool rowAbsolute, bool columnAbsolute, ReportInterface.ReferenceStyle referenceStyle, string external, string relativeTo)
        {
            if (_range == null) return null;
            return _range.get_Address(rowAbsolute, columnAbsolute, EnumMapper.ReferenceStyleToXlReferenceStyle(referenceStyle),
                (object)external ?? Missing.Value, (object)relativeTo ?? Missing.Value);
        }

        public override ReportInterface.Range Cells
        {
            get
            {
                // Throws ArgumentException here, where the other members fall back to null or -1.
                if (_range == null) throw new System.ArgumentException("Range");

                return new Range(_range.Cells);
            }
        }

        public override object Formula
        {
            get
            {
                if (_range == null) return null;
                // As with Value, a formula value that is not a string reads as null.
                return _range.Formula as string;
            }
            set
            {
                if (_range != null)
                {
                    _range.Formula = value;
                }
            }
        }

        /// <summary>
        /// Row and Column are the 1-based numbers of the range's first row and column; -1 means no
        /// range is wrapped.
        /// </summary>
        public override long Row
        {
            get
            {
                if (_range == null) return -1;
                return _range.Row;
            }
        }

        public override long Column
        {
            get
            {
                if (_range == null) return -1;
                return _range.Column;
            }
        }
    }
}
