/*
 * Wraps a pivot cube field so report code can read its type, name, value and caption, move it
 * between pivot areas, set its position and current page, allow multiple page items and reach its
 * pivot fields. Interop enums are converted through EnumMapper in both directions, so callers only
 * see the host-neutral enum types. When no field is wrapped, getters return fallbacks and setters
 * do nothing. ExcelCubeField gives other adapters in the assembly the interop object.
 */
namespace Ixvatro.Excel.ExcelReportInterface
{
    using Excel = Microsoft.Office.Interop.Excel;

    public class CubeField : Ixvatro.ReportInterface.CubeField
    {
        private Excel.CubeField _cubeField;

        public CubeField(Excel.CubeField cubeField)
        {
            _cubeField = cubeField;
        }

        /// <summary>
        /// Rebinds the adapter. An argument that is not a cube field sets the field to null, which
        /// sends every member down its fallback path. Returns this for chaining.
        /// </summary>
        public sealed override ReportInterface.CubeField Initialize(object cubeField)
        {
            _cubeField = cubeField as Excel.CubeField;

            return this;
        }

        internal Microsoft.Office.Interop.Excel.CubeField ExcelCubeField { get { return _cubeField; } }

        public override ReportInterface.CubeFieldType CubeFieldType
        {
            get
            {
                // The type and subtype fall back to Hierarchy and Attribute, the same fallbacks as
                // EnumMapper's.
                if (_cubeField == null) return ReportInterface.CubeFieldType.Hierarchy;
                return EnumMapper.XlCubeFieldTypeToCubeFieldType(_cubeField.CubeFieldType);
            }
        }

        public override ReportInterface.CubeFieldSubtype CubeFieldSubtype
        {
            get
            {
                if (_cubeField == null) return ReportInterface.CubeFieldSubtype.CubeAttribute;
                return EnumMapper.XlCubeFieldSubTypeToCubeFieldSubType(_cubeField.CubeFieldSubType);
            }
        }

        public override bool EnableMultiplePageItems
        {
            get
            {
                if (_cubeField == null) return false;
                return _cubeField.EnableMultiplePageItems;
            }
            set
            {
                if (_cubeField != null)
                {
                    _cubeField.EnableMultiplePageItems = value;
                }
            }
        }

        public override string Name
        {
            get
            {
                if (_cubeField == null) return null;
                return _cubeField.Name;
            }
        }

        public override ReportInterface.PivotFieldOrientation Orientation
        {
            get
            {
                // A missing field reads as xlHidden, the same value reported by a field that is
                // not placed on any pivot axis.
                if (_cubeField == null) return ReportInterface.PivotFieldOrientation.Hidden;
                return EnumMapper.XlPivotFieldOrientationToPivotFieldOrientation(_cubeField.Orientation);
            }
            set
            {
                if (_cubeField != null)
                {
                    // After mapping the enum, setting the orientation moves the field to the row,
                    // column, page or data area, or removes it from the layout when the value is
                    // hidden.
                    _cubeField.Orientation = EnumMapper.PivotFieldOrientationToXlPivotFieldOrientation(value);
                }
            }
        }

        public override ReportInterface.PivotFields PivotFields
        {
            get
            {
                if (_cubeField == null) return null;
                return new PivotFields(_cubeField.PivotFields);
            }
        }

        /// <summary>
        /// Asks the spreadsheet to build the pivot fields behind this cube field, which PivotFields
        /// then lists. Does nothing when no field is wrapped.
        /// </summary>
        public override void CreatePivotFields()
        {
            if (_cubeField != null)
            {
                _cubeField.CreatePivotFields();
            }
        }

        public override string Value
        {
            get
            {
                if (_cubeField == null) return null;
                return _cubeField.Value;
            }
        }

        public override int Position
        {
            get
            {
                // -1 marks a missing field; real positions start at 1.
                if (_cubeField == null) return -1;
                return _cubeField.Position;
            }
            set
            {
                if (_cubeField != null)
                {
                    _cubeField.Position = value;
                }
            }
        }

        public override string Caption
        {
            get
            {
                if (_cubeField == null) return null;
                return _cubeField.Caption;
            }
            set
            {
                if (_cubeField != null)
                {
                    _cubeField.Caption = value;
                }
            }
        }

        /// <summary>
        /// Selects the page-field item by name and is read and written as a plain string.
        /// </summary>
        public override string CurrentPageName
        {
            get
            {
                if (_cubeField == null) return null;
                return _cubeField.CurrentPageName;
            }
            set
            {
                if (_cubeField != null)
                {
                    _cubeField.CurrentPageName = value;
                }
            }
        }
    }
}
