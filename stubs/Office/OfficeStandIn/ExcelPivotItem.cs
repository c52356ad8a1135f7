/*
 * Stand-in for Excel interop: an item of an in-memory pivot field, with its caption, visibility
 * and drill state.
 */
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// A pivot item.
    /// </summary>
    public class ExcelPivotItem : PivotItem
    {
        private readonly ExcelPivotField _field;

        public ExcelPivotItem(ExcelPivotField field, string name, string caption)
        {
            _field = field;
            Name = name;
            Caption = caption ?? name;
            Visible = true;
        }

        public string Name { get; private set; }

        public string Value
        {
            get { return Name; }
            set { Name = value; }
        }

        public string Caption { get; set; }

        public bool Visible { get; set; }

        public bool DrilledDown { get; set; }

        public int Position
        {
            get { return _field.PositionOf(this); }
        }

        public PivotField Parent
        {
            get { return _field; }
        }
    }
}
