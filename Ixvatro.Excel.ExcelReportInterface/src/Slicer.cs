/*
 * Passes every slicer property and the Delete call straight through to the spreadsheet slicer.
 * Only the parent, cache and cache level are converted, each into a new adapter wrapper. No member
 * checks for a missing slicer, so a wrapper built around null throws a NullReferenceException on
 * first use, unlike most wrappers in this layer.
 */
using Ixvatro.ReportInterface;

namespace Ixvatro.Excel.ExcelReportInterface
{
    public class Slicer : Ixvatro.ReportInterface.Slicer
    {
        /// <summary>
        /// Set once in the constructor and never reassigned afterwards. Every member reads it
        /// directly.
        /// </summary>
        Microsoft.Office.Interop.Excel.Slicer _slicer;

        public Slicer(Microsoft.Office.Interop.Excel.Slicer slicer)
        {
            _slicer = slicer;
        }

        public override void Delete()
        {
            // Delete removes the slicer in the spreadsheet but leaves this wrapper still holding
            // the same reference.
            _slicer.Delete();
        }

        public override string Caption
        {
            get
            {
                return _slicer.Caption;
            }
            set
            {
                _slicer.Caption = value;
            }
        }

        public override double ColumnWidth
        {
            get
            {
                // Sizes and positions are doubles passed through without unit conversion or
                // validation in this wrapper.
                return _slicer.ColumnWidth;
            }
            set
            {
                _slicer.ColumnWidth = value;
            }
        }

        public override bool DisplayHeader
        {
            get
            {
                return _slicer.DisplayHeader;
            }
            set
            {
                _slicer.DisplayHeader = value;
            }
        }

        public override double Height
        {
            get
            {
                return _slicer.Height;
            }
            set
            {
                _slicer.Height = value;
            }
        }

        public override double Left
        {
            get
            {
                return _slicer.Left;
            }
            set
            {
                _slicer.Left = value;
            }
        }

        public override string Name
        {
            get
            {
                return _slicer.Name;
            }
            set
            {
                _slicer.Name = value;
            }
        }

        public override int NumberOfColumns
        {
            get
            {
                return _slicer.NumberOfColumns;
            }
            set
            {
                // The column count is forwarded unchecked, and no range is enforced here.
                _slicer.NumberOfColumns = value;
            }
        }

        public override Ixvatro.ReportInterface.Worksheet Parent
        {
            get
            {
                // Each read of Parent builds a new Worksheet wrapper from the slicer's parent, so
                // successive reads return distinct objects.
                return new Worksheet(_slicer.Parent);
            }
        }

        public override double RowHeight
        {
            get
            {
                return _slicer.RowHeight;
            }
            set
            {
                _slicer.RowHeight = value;
            }
        }

        public override Ixvatro.ReportInterface.SlicerCache SlicerCache
        {
            get
            {
                // SlicerCache and SlicerCacheLevel likewise wrap the current underlying object
                // anew on every read.
                return new SlicerCache(_slicer.SlicerCache);
            }
        }

        public override Ixvatro.ReportInterface.SlicerCacheLevel SlicerCacheLevel
        {
            get
            {
                return new SlicerCacheLevel(_slicer.SlicerCacheLevel);
            }
        }

        public override double Top
        {
            get
            {
                return _slicer.Top;
            }
            set
            {
                _slicer.Top = value;
            }
        }

        public override double Width
        {
            get
            {
                return _slicer.Width;
            }
            set
            {
                _slicer.Width = value;
            }
        }
    }
}
