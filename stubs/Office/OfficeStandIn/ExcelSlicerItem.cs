/*
 * Stand-in for Excel interop: a slicer item of the in-memory Excel, over a pivot item of the
 * cache's cube field; it is selected while that item is shown.
 */
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// A slicer item.
    /// </summary>
    public class ExcelSlicerItem : SlicerItem
    {
        private readonly ExcelSlicerCache _cache;
        private readonly ExcelPivotItem _item;

        public ExcelSlicerItem(ExcelSlicerCache cache, ExcelPivotItem item)
        {
            _cache = cache;
            _item = item;
        }

        public string Caption
        {
            get { return _item.Caption; }
        }

        public string Name
        {
            get { return _item.Name; }
        }

        public string SourceName
        {
            get { return _item.Name; }
        }

        public string SourceNameStandard
        {
            get { return _item.Name; }
        }

        public string Value
        {
            get { return _item.Caption; }
        }

        public bool HasData
        {
            get { return true; }
        }

        public bool Selected
        {
            get { return _item.Visible; }
            set { _item.Visible = value; }
        }

        public SlicerCache Parent
        {
            get { return _cache; }
        }
    }
}
