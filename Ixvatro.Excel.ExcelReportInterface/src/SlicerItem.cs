/*
 * Wraps one slicer item, exposing its caption, name, value, source names and data flag, and lets
 * report code select or deselect it. Parent climbs back to the owning cache as a new SlicerCache
 * adapter. No member checks for a missing item, so every call goes straight to the wrapped object.
 */
namespace Ixvatro.Excel.ExcelReportInterface
{
    public class SlicerItem : Ixvatro.ReportInterface.SlicerItem
    {
        private Microsoft.Office.Interop.Excel.SlicerItem _slicerItem;

        public SlicerItem(Microsoft.Office.Interop.Excel.SlicerItem slicerItem)
        {
            _slicerItem = slicerItem;
        }

        public override string Caption
        {
            get { return _slicerItem.Caption; }
        }

        public override bool HasData
        {
            get { return _slicerItem.HasData; }
        }

        public override string Name
        {
            get { return _slicerItem.Name; }
        }

        public override ReportInterface.SlicerCache Parent
        {
            get { return new SlicerCache(_slicerItem.Parent); }
        }

        public override bool Selected
        {
            get
            {
                return _slicerItem.Selected;
            }
            // Writes straight through, changing which items the slicer's filter keeps.
            set
            {
                _slicerItem.Selected = value;
            }
        }

        public override string SourceName 
        {
            get { return _slicerItem.SourceName; }
        }

        public override string SourceNameStandard
        {
            get { return _slicerItem.SourceNameStandard; }
        }

        public override string Value 
        {
            get { return _slicerItem.Value; }
        }
    }
}
