/*
 * Stand-in for Excel interop: a pivot field of the in-memory Excel, a level (or the measure or set)
 * of a cube field. Its area and position are those of its cube field. It holds the items it is
 * given with AddItem, which of them are visible, the page selection and its display settings;
 * a change of visible items or page selection updates the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// A pivot field.
    /// </summary>
    public class ExcelPivotField : PivotField
    {
        private readonly ExcelCubeField _cubeField;
        private readonly List<ExcelPivotItem> _items = new List<ExcelPivotItem>();

        public ExcelPivotField(ExcelCubeField cubeField, string name)
        {
            _cubeField = cubeField;
            Name = name;
            SourceName = name;
            EnableItemSelection = true;
            Calculation = XlPivotFieldCalculation.xlNoAdditionalCalculation;
            NumberFormat = "General";
        }

        public string Name { get; set; }

        public string Value
        {
            get { return Name; }
            set { Name = value; }
        }

        /// <summary>
        /// The caption of a data field, as AddDataField gave it.
        /// </summary>
        public string Caption { get; set; }

        public string SourceName { get; private set; }

        public string NumberFormat { get; set; }

        public bool EnableItemSelection { get; set; }

        public bool EnableMultiplePageItems
        {
            get { return _cubeField.EnableMultiplePageItems; }
            set { _cubeField.EnableMultiplePageItems = value; }
        }

        public bool DrilledDown { get; set; }

        public bool ShowAllItems { get; set; }

        public object BaseItem { get; set; }

        public object BaseField { get; set; }

        public XlPivotFieldCalculation Calculation { get; set; }

        public CubeField CubeField
        {
            get { return _cubeField; }
        }

        public XlPivotFieldOrientation Orientation
        {
            get { return _cubeField.Orientation; }
            set { _cubeField.Orientation = value; }
        }

        /// <summary>
        /// The 1-based position in the area, as a number.
        /// </summary>
        public object Position
        {
            get { return (double)_cubeField.Position; }
            set { _cubeField.Position = Convert.ToInt32(value); }
        }

        public Range DataRange
        {
            get { return _cubeField.Table.DataRangeOf(_cubeField); }
        }

        public string CurrentPageName
        {
            get { return _cubeField.CurrentPageName; }
            set
            {
                _cubeField.CurrentPageName = value;
                _cubeField.Table.Changed();
            }
        }

        /// <summary>
        /// The unique names of the visible items; setting it shows exactly those items.
        /// </summary>
        public object VisibleItemsList
        {
            get { return VisibleItems.Select(i => (object)i.Name).ToArray(); }
            set
            {
                HashSet<string> visible = new HashSet<string>(((Array)value).Cast<object>().Select(Convert.ToString));
                foreach (ExcelPivotItem item in _items) item.Visible = visible.Contains(item.Name);
                _cubeField.Table.Changed();
            }
        }

        internal List<ExcelPivotItem> VisibleItems
        {
            get { return _items.FindAll(i => i.Visible); }
        }

        /// <summary>
        /// All items, or one by name or 1-based position.
        /// </summary>
        public object PivotItems(object Index)
        {
            ExcelPivotItems items = new ExcelPivotItems(_items);
            return Arguments.IsMissing(Index) ? (object)items : items.Item(Index);
        }

        /// <summary>
        /// Gives the field an item, such as "[Date].[Year].&amp;[2014]"; it starts visible.
        /// </summary>
        public ExcelPivotItem AddItem(string name, string caption = null)
        {
            ExcelPivotItem item = new ExcelPivotItem(this, name, caption);
            _items.Add(item);
            return item;
        }

        internal int PositionOf(ExcelPivotItem item)
        {
            return _items.IndexOf(item) + 1;
        }
    }
}
