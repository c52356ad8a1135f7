/*
 * Adapts an Excel embedded OLE object to the reporting interface. Every member forwards to the
 * wrapped object. When none is wrapped, geometry reads as -1, Placement and the Delete and Select
 * results as null, PrintObject as false, and every setter does nothing. Left, Top, Width and
 * Height are Excel's position and size values in points.
 */
using R = Ixvatro.ReportInterface;
using M = Microsoft.Office.Interop.Excel;

namespace Ixvatro.Excel.ExcelReportInterface
{
    public class OleObject : R.OleObject
    {
        /// <summary>
        /// Leaves the object null, so every member returns its default.
        /// </summary>
        public OleObject()
        {
        }

        public OleObject(M.OLEObject oleObject)
        {
            _oleObject = oleObject;
        }

        /// <summary>
        /// Returns whatever Excel's Delete returns, or null when nothing is wrapped.
        /// </summary>
        public override object Delete()
        {
            if (_oleObject == null)
                return null;

            return _oleObject.Delete();
        }

        /// <summary>
        /// A -1 here means no object is wrapped; the same sentinel is used by Width, Top and
        /// Height.
        /// </summary>
        public override double Left
        {
            get
            {
                if (_oleObject == null)
                    return -1;

                return _oleObject.Left;
            }
            set
            {
                if (_oleObject == null)
                    return;

                _oleObject.Left = value;
            }
        }

        public override double Width
        {
            get
            {
                if (_oleObject == null)
                    return -1;

                return _oleObject.Width;
            }
            set
            {
                if (_oleObject == null)
                    return;

                _oleObject.Width = value;
            }
        }

        public override double Top
        {
            get
            {
                if (_oleObject == null)
                    return -1;

                return _oleObject.Top;
            }
            set
            {
                if (_oleObject == null)
                    return;

                _oleObject.Top = value;
            }
        }

        public override double Height
        {
            get
            {
                if (_oleObject == null)
                    return -1;

                return _oleObject.Height;
            }
            set
            {
                if (_oleObject == null)
                    return;

                _oleObject.Height = value;
            }
        }

        /// <summary>
        /// Placement is passed through untyped, so any value is handed to Excel unchecked.
        /// </summary>
        public override object Placement
        {
            get
            {
                if (_oleObject == null)
                    return null;

                return _oleObject.Placement;
            }
            set
            {
                if (_oleObject == null)
                    return;

                _oleObject.Placement = value;
            }
        }

        public override bool PrintObject
        {
            get
            {
                if (_oleObject == null)
                    return false;

                return _oleObject.PrintObject;
            }
            set
            {
                if (_oleObject == null)
                    return;

                _oleObject.PrintObject = value;
            }
        }

        /// <summary>
        /// replace is passed straight to Excel's Select, which decides whether the current
        /// selection is replaced or extended.
        /// </summary>
        public override object Select(bool replace)
        {
            if (_oleObject == null)
                return null;
            
            return _oleObject.Select(replace);
        }

        private readonly M.OLEObject _oleObject;
    }
}
