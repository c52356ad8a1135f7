/*
 * Wraps one Excel pivot cell and exposes the field, items and lines it belongs to as
 * reporting-layer wrappers. The constructor routes through Initialize, so both entry points store
 * the object the same way. Members split into two groups: the item lists and PivotItem return null
 * when no cell is wrapped, while the cell type, data field, lines and pivot field throw
 * ArgumentException.
 */
using System;
using _Excel = Microsoft.Office.Interop.Excel;

namespace Ixvatro.Excel.ExcelReportInterface
{
    public class PivotCell : Ixvatro.ReportInterface.PivotCell
    {
        /// <summary>
        /// Null when Initialize receives anything other than an Excel pivot cell.
        /// </summary>
        private _Excel.PivotCell _pivotCell;

        public PivotCell(Microsoft.Office.Interop.Excel.PivotCell pivotCell)
            : base()
        {
            Initialize(pivotCell);
        }

        public sealed override Ixvatro.ReportInterface.PivotCell Initialize(object pivotCell)
        {
            // The as cast never throws, so a wrong argument type leaves the wrapper empty.
            // Returning this allows chaining.
            _pivotCell = pivotCell as Microsoft.Office.Interop.Excel.PivotCell;

            return this;
        }

        /// <summary>
        /// Gets the column items.
        /// </summary>
        public override Ixvatro.ReportInterface.PivotItemList ColumnItems
        {
            get
            {
                if (_pivotCell == null)
                {
                    return null;
                }

                // A fresh PivotItemList wrapper is built on every read.
                return new PivotItemList(_pivotCell.ColumnItems);
            }
        }

        /// <summary>
        /// Gets the row items.
        /// </summary>
        public override Ixvatro.ReportInterface.PivotItemList RowItems
        {
            get
            {
                if (_pivotCell == null)
                {
                    return null;
                }

                return new PivotItemList(_pivotCell.RowItems);
            }
        }

        /// <summary>
        /// Gets the pivot item.
        /// </summary>
        public override Ixvatro.ReportInterface.PivotItem PivotItem
        {
            get
            {
                if (_pivotCell == null)
                {
                    return null;
                }

                return new PivotItem(_pivotCell.PivotItem);
            }
        }

        /// <summary>
        /// Gets the pivot cell.
        /// </summary>
        public override Ixvatro.ReportInterface.PivotCellType PivotCellType
        {
            get
            {
                if (_pivotCell == null)
                {
                    throw new ArgumentException("PivotCell");
                }

                // Excel's cell type is translated through EnumMapper into the reporting layer's
                // enum.
                return EnumMapper.XlPivotCellTypeToPivotCellType(_pivotCell.PivotCellType);
            }
        }

        /// <summary>
        /// Gets the data field.
        /// </summary>
        public override Ixvatro.ReportInterface.PivotField DataField
        {
            get
            {
                if (_pivotCell == null)
                {
                    throw new ArgumentException("PivotCell");
                }

                // The Excel value is wrapped without a check, and any error Excel raises for this
                // cell reaches the caller.
                return new PivotField(_pivotCell.DataField); 
            }
        }

        /// <summary>
        /// Gets the pivot column line.
        /// </summary>
        public override Ixvatro.ReportInterface.PivotLine PivotColumnLine
        {
            get
            {
                if (_pivotCell == null)
                {
                    throw new ArgumentException("PivotCell");
                }

                // Each read returns a new PivotLine around the column line Excel reports for this
                // cell.
                return new PivotLine(_pivotCell.PivotColumnLine);
            }
        }

        /// <summary>
        /// Gets the pivot row line.
        /// </summary>
        public override Ixvatro.ReportInterface.PivotLine PivotRowLine
        {
            get
            {
                if (_pivotCell == null)
                {
                    throw new ArgumentException("PivotCell");
                }

                return new PivotLine(_pivotCell.PivotRowLine);
            }
        }

        /// <summary>
        /// Gets the pivot field.
        /// </summary>
        public override Ixvatro.ReportInterface.PivotField PivotField
        {
            get
            {
                if (_pivotCell == null)
                {
                    throw new ArgumentException("PivotCell");
                }

                return new PivotField(_pivotCell.PivotField);
            }
        }
    }
}
