/*
 * Adapts a pivot table field to the neutral reporting interface. Orientation and calculation enums
 * are mapped through EnumMapper, and cube fields, items and ranges are wrapped in adapter classes.
 * Most members tolerate a missing field by returning null, false, -1 or xlHidden and by ignoring
 * writes. Calculation and the BaseItem and BaseField setters throw ExcelReportInterfaceException
 * instead. Equality is based on the wrapped object.
 */
using Ixvatro.ReportInterface;

namespace Ixvatro.Excel.ExcelReportInterface
{
    public class PivotField : Ixvatro.ReportInterface.PivotField
    {
        /// <summary>
        /// Not readonly, because Initialize replaces it. Every member reads it afresh, so a swap
        /// takes effect on the next call.
        /// </summary>
        private Microsoft.Office.Interop.Excel.PivotField _pivotField;

        public PivotField(Microsoft.Office.Interop.Excel.PivotField pivotField)
        {
            _pivotField = pivotField;
        }

        /// <summary>
        /// Any argument that is not a spreadsheet pivot field, null included, clears the wrapped
        /// field instead of throwing. The same instance is returned so calls can be chained.
        /// </summary>
        public override sealed Ixvatro.ReportInterface.PivotField Initialize(object pivotField)
        {
            _pivotField = pivotField as Microsoft.Office.Interop.Excel.PivotField;

            return this;
        }

        public override string Name
        {
            get
            {
                // String members return null when no field is wrapped, and their setters ignore
                // the value.
                if (_pivotField == null) return null;
                return _pivotField.Name;
            }
            set
            {
                if (_pivotField == null) return;
                _pivotField.Name = value;
            }
        }

        public override string CurrentPageName
        {
            get
            {
                if (_pivotField == null) return null;
                return _pivotField.CurrentPageName;
            }
            set
            {
                if (_pivotField == null) return;
                _pivotField.CurrentPageName = value;

            }
        }

        public override bool EnableItemSelection
        {
            get
            {
                if (_pivotField == null) return false;
                // Boolean reads return false when the wrapper is empty, which cannot be told apart
                // from a genuine false.
                return _pivotField.EnableItemSelection;

            }
            set
            {
                if (_pivotField == null) return;
                _pivotField.EnableItemSelection = value;
            }
        }

        public override bool EnableMultiplePageItems
        {
            get
            {
                if (_pivotField == null) return false;
                return _pivotField.EnableMultiplePageItems;
            }
            set
            {
                if (_pivotField == null) return;
                _pivotField.EnableMultiplePageItems = value;
            }
        }

        public override bool DrilledDown
        {
            get
            {
                if (_pivotField == null) return false;
                return _pivotField.DrilledDown;
            }
            set
            {
                if (_pivotField == null) return;
                _pivotField.DrilledDown = value;
            }
        }

        public override string NumberFormat
        {
            get
            {
                if (_pivotField == null) return null;
                return _pivotField.NumberFormat;
            }
            set
            {
                if (_pivotField == null) return;
                _pivotField.NumberFormat = value;
            }
        }

        public override object VisibleItemsList
        {
            get
            {
                if (_pivotField == null) return null;
                // The visible items list travels as an untyped object in both directions, and no
                // conversion is done here.
                return _pivotField.VisibleItemsList;
            }
            set
            {
                if (_pivotField == null) return;
                _pivotField.VisibleItemsList = value;
            }
        }

        public override string Value
        {
            get
            {
                if (_pivotField == null) return null;
                return _pivotField.Value;
            }
            set
            {
                if (_pivotField == null) return;
                _pivotField.Value = value;
            }
        }

        public override PivotFieldOrientation Orientation
        {
            get
            {
                // With no field, orientation reports xlHidden, so to callers a missing field looks
                // like a hidden one.
                if (_pivotField == null) return PivotFieldOrientation.Hidden;
                return EnumMapper.XlPivotFieldOrientationToPivotFieldOrientation(_pivotField.Orientation);
            }
            set
            {
                if (_pivotField == null) return;
                // The neutral value is mapped to the spreadsheet enum before assignment, and
                // EnumMapper decides how each value translates.
                _pivotField.Orientation =
                    EnumMapper.PivotFieldOrientationToXlPivotFieldOrientation(value);
            }
        }

        public override Ixvatro.ReportInterface.CubeField CubeField 
        { 
            get
            {
                if (_pivotField == null) return null;
                // A new CubeField wrapper is built on each read around whatever the field returns.
                return new CubeField(_pivotField.CubeField);
            }
        }

        public override Ixvatro.ReportInterface.PivotItems PivotItems()
        {
            if (_pivotField == null) return null;
            // The untyped result is cast with as, so anything other than a PivotItems collection
            // reaches the wrapper as null.
            return new PivotItems(_pivotField.PivotItems() as Microsoft.Office.Interop.Excel.PivotItems);
        }

        public override Ixvatro.ReportInterface.PivotItem PivotItems(string index)
        {
            if (_pivotField == null) return null;
            // A single item is looked up by the string index through the same automation method. A
            // result that is not an item is wrapped as null.
            return new PivotItem(_pivotField.PivotItems(index) as Microsoft.Office.Interop.Excel.PivotItem);
        }

        public override string SourceName 
        { 
            get
            {
                if (_pivotField == null) return null;
                return _pivotField.SourceName;
            }
        }

        public override Ixvatro.ReportInterface.Range DataRange
        { 
            get
            {
                if (_pivotField == null) return null;
                return new Range(_pivotField.DataRange);
            }
        }

        public override double Position 
        {
            get
            {
                // A missing field reports position -1, which lies outside any real position.
                // Otherwise the value is converted to double.
                if (_pivotField == null) return -1;

                return (double)_pivotField.Position;
            }
            set
            {
                if (_pivotField == null) return;
                _pivotField.Position = value;
            }
        }

        public override bool ShowAllItems
        {
            get
            {
                if (_pivotField == null) return false;
                return _pivotField.ShowAllItems;
            }
            set
            {
                if (_pivotField == null) return;
                _pivotField.ShowAllItems = value;
            }
        }

        public override PivotFieldCalculation Calculation
        { 
            get
            {
                // Calculation has no neutral fallback, so a missing field throws on both read and
                // write instead of returning a default.
                if (_pivotField == null) throw new ExcelReportInterfaceException();
                return EnumMapper.XlPivotFieldCalculationToPivotFieldCalculation(_pivotField.Calculation);
            }
            set
            {
                if (_pivotField == null) throw new ExcelReportInterfaceException();
                _pivotField.Calculation = EnumMapper.PivotFieldCalculationToXlPivotFieldCalculation(value);
            }
        }

        public override object BaseItem
        {
            get
            {
                // BaseItem and BaseField read as null without a field but throw when written, so a
                // write is never dropped silently.
                if (_pivotField == null) return null;
                return _pivotField.BaseItem;
            }
            set
            {
                if (_pivotField == null) throw new ExcelReportInterfaceException();
                _pivotField.BaseItem = value;
            }
        }

        public override object BaseField
        {
            get
            {
                if (_pivotField == null) return null;
                return _pivotField.BaseField;
            }
            set
            {
                if (_pivotField == null) throw new ExcelReportInterfaceException();
                _pivotField.BaseField = value;
            }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            var other = obj as PivotField;
            if (_pivotField == null || other == null) return false;
            // Two wrappers count as equal when they wrap the same field. A wrapper with no field
            // is equal only to itself.
            return _pivotField.Equals(other._pivotField);
        }

        public override int GetHashCode()
        {
            // Without a field, the object's own hash is used, so empty wrappers differ from one
            // another. With a field, the hash comes from the wrapped object.
            if (_pivotField == null) return base.GetHashCode();
            return _pivotField.GetHashCode();
        }
    }
}
