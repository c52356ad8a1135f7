/*
 * Stand-in for Excel interop: a cube field of an in-memory pivot table: a hierarchy, measure or
 * set, with its area (orientation) and position in the table, caption, page selection and pivot
 * fields. Its fields are made when it is first placed, or by CreatePivotFields: one field of the
 * same name unless levels were given with AddPivotField.
 */
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// A cube field.
    /// </summary>
    public class ExcelCubeField : CubeField
    {
        private readonly ExcelPivotTable _table;
        private readonly List<ExcelPivotField> _fields = new List<ExcelPivotField>();

        public ExcelCubeField(ExcelPivotTable table, string name, XlCubeFieldType type, XlCubeFieldSubType subType, string caption)
        {
            _table = table;
            Name = name;
            CubeFieldType = type;
            CubeFieldSubType = subType;
            Caption = caption ?? ShortName(name);
        }

        private static string ShortName(string name)
        {
            int start = name.LastIndexOf('[');
            return start < 0 ? name : name.Substring(start + 1).TrimEnd(']');
        }

        internal ExcelPivotTable Table
        {
            get { return _table; }
        }

        public string Name { get; private set; }

        public string Value
        {
            get { return Name; }
        }

        public XlCubeFieldType CubeFieldType { get; private set; }

        public XlCubeFieldSubType CubeFieldSubType { get; private set; }

        public string Caption { get; set; }

        public bool EnableMultiplePageItems { get; set; }

        /// <summary>
        /// The unique name of the selected page item, such as "[Date].[Year].&amp;[2014]".
        /// </summary>
        public string CurrentPageName { get; set; }

        /// <summary>
        /// The area of the table; placing a field makes its pivot fields.
        /// </summary>
        public XlPivotFieldOrientation Orientation
        {
            get { return _table.AreaOf(this); }
            set
            {
                if (value == Orientation) return;
                if (value == XlPivotFieldOrientation.xlDataField && CubeFieldType != XlCubeFieldType.xlMeasure)
                    throw Arguments.Error("Only measures can be placed in the data area.");
                if (value != XlPivotFieldOrientation.xlHidden) CreatePivotFields();
                _table.Move(this, value);
            }
        }

        /// <summary>
        /// The 1-based position within the area.
        /// </summary>
        public int Position
        {
            get { return _table.PositionOf(this); }
            set { _table.Reposition(this, value); }
        }

        public PivotFields PivotFields
        {
            get { return new ExcelPivotFields(() => _fields); }
        }

        internal List<ExcelPivotField> Fields
        {
            get { return _fields; }
        }

        public void CreatePivotFields()
        {
            if (_fields.Count == 0) AddPivotField(Name);
        }

        /// <summary>
        /// Gives the cube field a pivot field, such as a level "[Date].[Calendar].[Year]".
        /// </summary>
        public ExcelPivotField AddPivotField(string name)
        {
            ExcelPivotField field = new ExcelPivotField(this, name);
            _fields.Add(field);
            return field;
        }
    }
}
