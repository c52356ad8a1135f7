/*
 * Wraps one host pivot item, which cannot be changed after construction because Initialize always
 * throws NotSupportedException. Each property forwards to the host item. On an unloaded adapter,
 * getters return null, 0 or false and setters do nothing, except Visible, whose getter throws
 * ExcelReportInterfaceException.
 */
using System;

namespace Ixvatro.Excel.ExcelReportInterface
{
    using Excel = Microsoft.Office.Interop.Excel;

    public class PivotItem : Ixvatro.ReportInterface.PivotItem
    {
        private readonly Excel.PivotItem _pivotItem;

        public PivotItem(Excel.PivotItem pivotItem)
        {
            _pivotItem = pivotItem;
        }

        public override ReportInterface.PivotItem Initialize(object pivotItem)
        {
            throw new NotSupportedException();
        }

        public override String Name
        {
            get { return _pivotItem != null ? _pivotItem.Name : null; }
        }

        public override int Position
        {
            // The host position is cast to int. Zero is also what an unloaded adapter reports.
            get { return _pivotItem != null ? _pivotItem.Position : 0; }
        }

        public override ReportInterface.PivotField Parent
        {
            get
            {
                if (_pivotItem == null) { return null; }
                // A new PivotField adapter over the host's parent field is built on every read.
                return new PivotField(_pivotItem.Parent);
            }
        }

        public override String Value
        {
            get { return _pivotItem != null ? _pivotItem.Value : null; }
            set
            {
                if (_pivotItem != null)
                {
                    _pivotItem.Value = value;
                }
            }
        }

        public override bool DrilledDown
        {
            get { return _pivotItem != null ? _pivotItem.DrilledDown : false; }
            set
            {
                if (_pivotItem != null)
                {
                    _pivotItem.DrilledDown = value;
                }
            }
        }

        public override string Caption
        {
            get { return _pivotItem != null ? _pivotItem.Caption : null; }
            set
            {
                if (_pivotItem != null)
                {
                    _pivotItem.Caption = value;
                }
            }
        }

        public override bool Visible
        {
            get
            {
                // Throwing here ensures that a false result always comes from the host and never
                // from an unloaded adapter.
                if (_pivotItem == null) { throw new ExcelReportInterfaceException(); };
                return _pivotItem.Visible;
            }
            set
            {
                if (_pivotItem != null)
                {
                    _pivotItem.Visible = value;
                }
            }
        }
    }
}
