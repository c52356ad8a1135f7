/*
 * Stand-in for Excel interop: a slicer of the in-memory Excel: a named box on a sheet showing one
 * level of its slicer cache, with its size, position and display settings.
 */
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// A slicer.
    /// </summary>
    public class ExcelSlicer : Slicer
    {
        private readonly ExcelSlicerCache _cache;
        private readonly ExcelWorksheet _sheet;
        private readonly ExcelSlicerCacheLevel _level;

        public ExcelSlicer(ExcelSlicerCache cache, ExcelWorksheet sheet, ExcelSlicerCacheLevel level, string name, string caption)
        {
            _cache = cache;
            _sheet = sheet;
            _level = level;
            Name = name;
            Caption = caption;
            DisplayHeader = true;
            NumberOfColumns = 1;
            ColumnWidth = 130;
            RowHeight = 19.5;
        }

        public string Name { get; set; }

        public string Caption { get; set; }

        public bool DisplayHeader { get; set; }

        public int NumberOfColumns { get; set; }

        public double ColumnWidth { get; set; }

        public double RowHeight { get; set; }

        public double Height { get; set; }

        public double Width { get; set; }

        public double Left { get; set; }

        public double Top { get; set; }

        public Worksheet Parent
        {
            get { return _sheet; }
        }

        public SlicerCache SlicerCache
        {
            get { return _cache; }
        }

        public SlicerCacheLevel SlicerCacheLevel
        {
            get { return _level; }
        }

        public void Delete()
        {
            _cache.SlicerList.Remove(this);
        }
    }
}
