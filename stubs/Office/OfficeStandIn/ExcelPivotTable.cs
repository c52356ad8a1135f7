/*
 * Stand-in for Excel interop: an OLAP pivot table of the in-memory Excel. It holds the cube fields
 * it is given, the area (row, column, page, data or hidden) and position of each, its calculated
 * members and its flags. Its ranges follow a plain layout: page fields above the table, a header
 * row, one body row per visible item of the first row field and one body column per visible item
 * of the first column field and data field, and a grand total. A change of layout, RefreshTable
 * and Update raise PivotTableUpdate (while ManualUpdate is off), and the MDX is written from the
 * layout. No data is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// An in-memory pivot table.
    /// </summary>
    public class ExcelPivotTable : PivotTable
    {
        private readonly ExcelWorksheet _sheet;
        private readonly ExcelCubeFields _cubeFields;
        private readonly ExcelCalculatedMembers _calculatedMembers;
        private readonly Dictionary<XlPivotFieldOrientation, List<ExcelCubeField>> _areas = new Dictionary<XlPivotFieldOrientation, List<ExcelCubeField>>();
        private readonly int _row;
        private readonly int _column;
        private ExcelPivotCache _cache;
        private bool _manualUpdate;

        public ExcelPivotTable(ExcelWorksheet sheet, ExcelPivotCache cache, int row, int column, string name, XlPivotTableVersionList version)
        {
            _sheet = sheet;
            _cache = cache;
            _row = row;
            _column = column;
            Name = name;
            Version = version;
            ViewCalculatedMembers = true;
            _cubeFields = new ExcelCubeFields(this);
            _calculatedMembers = new ExcelCalculatedMembers(this);
            foreach (XlPivotFieldOrientation area in Enum.GetValues(typeof(XlPivotFieldOrientation))) _areas.Add(area, new List<ExcelCubeField>());
        }

        internal ExcelWorksheet Sheet
        {
            get { return _sheet; }
        }

        public string Name { get; private set; }

        public string Tag { get; set; }

        public XlPivotTableVersionList Version { get; private set; }

        public bool ViewCalculatedMembers { get; set; }

        public bool CalculatedMembersInFilters { get; set; }

        /// <summary>
        /// While on, layout changes raise no update; turning it off updates the table.
        /// </summary>
        public bool ManualUpdate
        {
            get { return _manualUpdate; }
            set
            {
                bool wasOn = _manualUpdate;
                _manualUpdate = value;
                if (wasOn && !value) Update();
            }
        }

        public dynamic Parent
        {
            get { return _sheet; }
        }

        public int CacheIndex
        {
            get { return _cache.Index; }
            set { _cache = ((ExcelPivotCaches)_sheet.Workbook.PivotCaches())[value]; }
        }

        public PivotCache PivotCache()
        {
            return _cache;
        }

        public CubeFields CubeFields
        {
            get { return _cubeFields; }
        }

        public CalculatedMembers CalculatedMembers
        {
            get { return _calculatedMembers; }
        }

        public Slicers Slicers
        {
            get { return ((ExcelSlicerCaches)_sheet.Workbook.SlicerCaches).SlicersOf(this); }
        }

        /// <summary>
        /// All fields, or one by name or 1-based position.
        /// </summary>
        public object PivotFields(object Index)
        {
            ExcelPivotFields fields = new ExcelPivotFields(() => _cubeFields.All.SelectMany(c => c.Fields).ToList());
            return Arguments.IsMissing(Index) ? (object)fields : fields.Item(Index);
        }

        public PivotFields RowFields
        {
            get { return AreaFields(XlPivotFieldOrientation.xlRowField); }
        }

        public PivotFields ColumnFields
        {
            get { return AreaFields(XlPivotFieldOrientation.xlColumnField); }
        }

        public PivotFields PageFields
        {
            get { return AreaFields(XlPivotFieldOrientation.xlPageField); }
        }

        public PivotFields DataFields
        {
            get { return AreaFields(XlPivotFieldOrientation.xlDataField); }
        }

        private ExcelPivotFields AreaFields(XlPivotFieldOrientation area)
        {
            return new ExcelPivotFields(() => _areas[area].SelectMany(c => c.Fields).ToList());
        }

        /// <summary>
        /// Puts a cube field in the data area and returns its field; the caption is kept on it.
        /// </summary>
        public PivotField AddDataField(object Field, object Caption, object Function)
        {
            ExcelCubeField cubeField = Field as ExcelCubeField;
            if (cubeField == null) throw Arguments.Error("AddDataField needs a cube field of this table.");
            cubeField.Orientation = XlPivotFieldOrientation.xlDataField;
            ExcelPivotField field = cubeField.Fields[0];
            if (!Arguments.IsMissing(Caption)) field.Caption = Arguments.ToText(Caption);
            return field;
        }

        internal XlPivotFieldOrientation AreaOf(ExcelCubeField cubeField)
        {
            return _areas.First(a => a.Value.Contains(cubeField)).Key;
        }

        /// <summary>
        /// A new cube field starts hidden.
        /// </summary>
        internal void Register(ExcelCubeField cubeField)
        {
            _areas[XlPivotFieldOrientation.xlHidden].Add(cubeField);
        }

        internal void Unregister(ExcelCubeField cubeField)
        {
            foreach (List<ExcelCubeField> list in _areas.Values) list.Remove(cubeField);
        }

        /// <summary>
        /// Moves a cube field to the end of another area.
        /// </summary>
        internal void Move(ExcelCubeField cubeField, XlPivotFieldOrientation area)
        {
            foreach (List<ExcelCubeField> list in _areas.Values) list.Remove(cubeField);
            _areas[area].Add(cubeField);
            Changed();
        }

        internal int PositionOf(ExcelCubeField cubeField)
        {
            return _areas[AreaOf(cubeField)].IndexOf(cubeField) + 1;
        }

        /// <summary>
        /// Moves a cube field to a 1-based position within its area.
        /// </summary>
        internal void Reposition(ExcelCubeField cubeField, int position)
        {
            List<ExcelCubeField> list = _areas[AreaOf(cubeField)];
            if (position < 1 || position > list.Count) throw Arguments.Error("Unable to set the Position property.");
            list.Remove(cubeField);
            list.Insert(position - 1, cubeField);
            Changed();
        }

        internal void Changed()
        {
            if (!_manualUpdate) Update();
        }

        /// <summary>
        /// Connects the cache when needed (raising WorkbookPivotTableOpenConnection) and raises
        /// PivotTableUpdate.
        /// </summary>
        public bool RefreshTable()
        {
            if (!_cache.IsConnected)
            {
                _cache.MakeConnection();
                _sheet.Application.OnWorkbookPivotTableOpenConnection(_sheet.Workbook, this);
            }
            Update();
            return true;
        }

        public void Update()
        {
            _sheet.Application.OnSheetPivotTableUpdate(_sheet, this);
        }

        /// <summary>
        /// The query for the layout: the data fields (crossed with the column fields) on columns,
        /// the row fields on rows and the single page items as the slicer.
        /// </summary>
        public string MDX
        {
            get
            {
                List<ExcelCubeField> data = _areas[XlPivotFieldOrientation.xlDataField];
                List<ExcelCubeField> rows = _areas[XlPivotFieldOrientation.xlRowField];
                List<ExcelCubeField> columns = _areas[XlPivotFieldOrientation.xlColumnField];
                if (data.Count == 0 && rows.Count == 0 && columns.Count == 0) return "";

                Func<IEnumerable<ExcelCubeField>, string> axis = fields => string.Join(" * ", fields.Select(f => f.CubeFieldType == XlCubeFieldType.xlSet ? f.Name : "{" + f.Name + ".Members}"));
                List<string> onColumns = new List<string>();
                if (data.Count > 0) onColumns.Add("{" + string.Join(", ", data.Select(f => f.Name)) + "}");
                if (columns.Count > 0) onColumns.Add(axis(columns));
                string mdx = "SELECT ";
                if (onColumns.Count > 0) mdx += "NON EMPTY " + string.Join(" * ", onColumns) + " ON COLUMNS";
                if (rows.Count > 0) mdx += (onColumns.Count > 0 ? ", " : "") + "NON EMPTY " + axis(rows) + " ON ROWS";
                string cube = Convert.ToString(_cache.CommandText);
                mdx += " FROM " + (cube.StartsWith("[") ? cube : "[" + cube + "]");
                List<string> pages = _areas[XlPivotFieldOrientation.xlPageField].Where(f => !string.IsNullOrEmpty(f.CurrentPageName)).Select(f => f.CurrentPageName).ToList();
                if (pages.Count > 0) mdx += " WHERE (" + string.Join(", ", pages) + ")";
                return mdx;
            }
        }

        private ExcelPivotField First(XlPivotFieldOrientation area)
        {
            ExcelCubeField cubeField = _areas[area].FirstOrDefault();
            return cubeField == null || cubeField.Fields.Count == 0 ? null : cubeField.Fields[0];
        }

        internal List<ExcelPivotItem> RowItems
        {
            get { return First(XlPivotFieldOrientation.xlRowField) == null ? new List<ExcelPivotItem>() : First(XlPivotFieldOrientation.xlRowField).VisibleItems; }
        }

        internal List<ExcelPivotItem> ColumnItems
        {
            get { return First(XlPivotFieldOrientation.xlColumnField) == null ? new List<ExcelPivotItem>() : First(XlPivotFieldOrientation.xlColumnField).VisibleItems; }
        }

        private int PageRows
        {
            get { int pages = _areas[XlPivotFieldOrientation.xlPageField].Count; return pages == 0 ? 0 : pages + 1; }
        }

        private int LabelColumns
        {
            get { return Math.Max(1, _areas[XlPivotFieldOrientation.xlRowField].Count); }
        }

        private int HeaderRows
        {
            get { return _areas[XlPivotFieldOrientation.xlColumnField].Count > 0 ? 2 : 1; }
        }

        private int BodyRows
        {
            get { return Math.Max(1, RowItems.Count) + 1; }
        }

        private int BodyColumns
        {
            get { return Math.Max(1, ColumnItems.Count) * Math.Max(1, _areas[XlPivotFieldOrientation.xlDataField].Count); }
        }

        private int Top
        {
            get { return _row + PageRows; }
        }

        /// <summary>
        /// The table without its page fields.
        /// </summary>
        public Range TableRange1
        {
            get { return new ExcelRange(_sheet, Top, _column, Top + HeaderRows + BodyRows - 1, _column + LabelColumns + BodyColumns - 1); }
        }

        /// <summary>
        /// The table with its page fields, which start at the destination cell.
        /// </summary>
        public Range TableRange2
        {
            get { return new ExcelRange(_sheet, _row, _column, Top + HeaderRows + BodyRows - 1, _column + LabelColumns + BodyColumns - 1); }
        }

        public Range DataBodyRange
        {
            get { return new ExcelRange(_sheet, Top + HeaderRows, _column + LabelColumns, Top + HeaderRows + BodyRows - 1, _column + LabelColumns + BodyColumns - 1); }
        }

        public PivotAxis PivotRowAxis
        {
            get { return new ExcelPivotAxis(this, true); }
        }

        public PivotAxis PivotColumnAxis
        {
            get { return new ExcelPivotAxis(this, false); }
        }

        /// <summary>
        /// The cells a field covers: the values of a data field, the labels of a row or column
        /// field, the item cell of a page field.
        /// </summary>
        internal ExcelRange DataRangeOf(ExcelCubeField cubeField)
        {
            int position = PositionOf(cubeField);
            switch (AreaOf(cubeField))
            {
                case XlPivotFieldOrientation.xlDataField:
                    return (ExcelRange)DataBodyRange;
                case XlPivotFieldOrientation.xlRowField:
                    return new ExcelRange(_sheet, Top + HeaderRows, _column + position - 1, Top + HeaderRows + BodyRows - 1, _column + position - 1);
                case XlPivotFieldOrientation.xlColumnField:
                    return new ExcelRange(_sheet, Top + HeaderRows - 1, _column + LabelColumns, Top + HeaderRows - 1, _column + LabelColumns + BodyColumns - 1);
                case XlPivotFieldOrientation.xlPageField:
                    return new ExcelRange(_sheet, _row + position - 1, _column + 1, _row + position - 1, _column + 1);
                default:
                    throw Arguments.Error("Unable to get the DataRange property of a hidden field.");
            }
        }

        /// <summary>
        /// The lines of the row axis (one per body row) or of the column axis (one per body
        /// column).
        /// </summary>
        internal int LineCount(bool rows)
        {
            return rows ? BodyRows : BodyColumns;
        }

        /// <summary>
        /// The label cell of a line: the row label of a body row, or the column header of a body
        /// column.
        /// </summary>
        internal ExcelPivotCell LineCell(bool rows, int position)
        {
            return rows ? CellAt(Top + HeaderRows + position - 1, _column) : CellAt(Top + HeaderRows - 1, _column + LabelColumns + position - 1);
        }

        /// <summary>
        /// What a cell of the table shows: a page field, a field header, a row or column item, a
        /// value or a grand total.
        /// </summary>
        internal ExcelPivotCell CellAt(int row, int column)
        {
            ExcelPivotCell cell = new ExcelPivotCell();
            List<ExcelCubeField> pages = _areas[XlPivotFieldOrientation.xlPageField];
            if (row < Top)
            {
                int page = row - _row;
                cell.Type = page < pages.Count ? XlPivotCellType.xlPivotCellPageFieldItem : XlPivotCellType.xlPivotCellBlankCell;
                if (page < pages.Count && pages[page].Fields.Count > 0) cell.Field = pages[page].Fields[0];
                return cell;
            }

            int bodyRow = row - Top - HeaderRows, bodyColumn = column - _column - LabelColumns;
            List<ExcelPivotItem> rowItems = RowItems, columnItems = ColumnItems;
            List<ExcelCubeField> data = _areas[XlPivotFieldOrientation.xlDataField];
            ExcelPivotItem rowItem = bodyRow >= 0 && bodyRow < rowItems.Count ? rowItems[bodyRow] : null;
            int columnIndex = bodyColumn < 0 ? -1 : bodyColumn / Math.Max(1, data.Count);
            ExcelPivotItem columnItem = columnIndex >= 0 && columnIndex < columnItems.Count ? columnItems[columnIndex] : null;
            if (rowItem != null) cell.Rows.Add(rowItem);
            if (columnItem != null) cell.Columns.Add(columnItem);
            if (data.Count > 0 && bodyColumn >= 0 && data[bodyColumn % data.Count].Fields.Count > 0) cell.Data = data[bodyColumn % data.Count].Fields[0];
            cell.RowLine = bodyRow >= 0 && bodyRow < BodyRows ? new ExcelPivotLine(this, true, bodyRow + 1) : null;
            cell.ColumnLine = bodyColumn >= 0 ? new ExcelPivotLine(this, false, bodyColumn + 1) : null;

            if (bodyRow < 0)
            {
                cell.Type = bodyColumn < 0 ? XlPivotCellType.xlPivotCellPivotField : XlPivotCellType.xlPivotCellPivotItem;
                cell.Field = bodyColumn < 0 ? First(XlPivotFieldOrientation.xlRowField) : First(XlPivotFieldOrientation.xlColumnField);
                cell.Item = columnItem;
            }
            else if (bodyColumn < 0)
            {
                cell.Type = rowItem == null ? XlPivotCellType.xlPivotCellGrandTotal : XlPivotCellType.xlPivotCellPivotItem;
                cell.Field = First(XlPivotFieldOrientation.xlRowField);
                cell.Item = rowItem;
            }
            else
            {
                cell.Type = rowItem == null && rowItems.Count > 0 ? XlPivotCellType.xlPivotCellGrandTotal : XlPivotCellType.xlPivotCellValue;
            }
            return cell;
        }
    }
}
