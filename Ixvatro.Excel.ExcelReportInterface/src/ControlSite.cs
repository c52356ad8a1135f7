/*
 * Wraps a Visual Studio Tools for Office control site so report code can move, size, print-flag,
 * select and delete an embedded control through the host-neutral ControlSite type. Every member
 * forwards to the wrapped site. When no site was supplied, getters return a fallback value and
 * setters do nothing, so a placeholder instance never throws.
 */
namespace Ixvatro.Excel.ExcelReportInterface
{
    public class ControlSite : Ixvatro.ReportInterface.ControlSite
    {
        /// <summary>
        /// May be null when the parameterless constructor was used, so every member checks it
        /// before forwarding.
        /// </summary>
        private readonly Microsoft.Office.Tools.Excel.ControlSite _controlSite;

        /// <summary>
        /// Leaves the wrapped site null. Positions then read as -1, Placement and method results as
        /// null, and PrintObject as false.
        /// </summary>
        public ControlSite() { }

        public ControlSite(Microsoft.Office.Tools.Excel.ControlSite controlSite)
        {
            _controlSite = controlSite;
        }

        /// <summary>
        /// Returns whatever the underlying Delete returns, or null when there is no wrapped site.
        /// </summary>
        public override object Delete()
        {
            if (_controlSite == null) return null;
            return _controlSite.Delete();
        }

        /// <summary>
        /// Returns -1 when there is no wrapped site, the same sentinel used by Width, Top and
        /// Height.
        /// </summary>
        public override double Left
        {
            get
            {
                if (_controlSite == null) return -1;
                return _controlSite.Left;
            }
            set
            {
                if (_controlSite == null) return;
                _controlSite.Left = value;
            }
        }

        public override double Width
        {
            get
            {
                if (_controlSite == null) return -1;
                return _controlSite.Width;
            }
            set
            {
                if (_controlSite == null) return;
                _controlSite.Width = value;
            }
        }

        public override double Top
        {
            get
            {
                if (_controlSite == null) return -1;
                return _controlSite.Top;
            }
            set
            {
                if (_controlSite == null) return;
                _controlSite.Top = value;
            }
        }

        public override double Height
        {
            get
            {
                if (_controlSite == null) return -1;
                return _controlSite.Height;
            }
            set
            {
                if (_controlSite == null) return;
                _controlSite.Height = value;
            }
        }

        /// <summary>
        /// Placement passes through as an untyped object in both directions, with no enum
        /// translation.
        /// </summary>
        public override object Placement
        {
            get
            {
                if (_controlSite == null) return null;
                return _controlSite.Placement;
            }
            set
            {
                if (_controlSite == null) return;
                _controlSite.Placement = value;
            }
        }

        public override bool PrintObject
        {
            get
            {
                if (_controlSite == null) return false;
                return _controlSite.PrintObject;
            }
            set
            {
                if (_controlSite == null) return;
                _controlSite.PrintObject = value;
            }
        }

        public override object Select(bool replace)
        {
            if (_controlSite == null) return null;
            return _controlSite.Select(replace);
        }
    }
}
