/*
 * Abstract wrapper over one pivot table field, bound through Initialize. It carries the field's
 * name, orientation, position, number format and page selection. Its item lists and visibility
 * flags are exposed with the underlying cube field, and Calculation, BaseField and BaseItem set a
 * show-values-as calculation.
 */
namespace Ixvatro.ReportInterface
{
    public abstract class PivotField
    {
        public abstract PivotField Initialize(object pivotField);
        public abstract string Name { get; set; }

        public abstract string CurrentPageName { get; set; }

        public abstract bool EnableItemSelection { get; set; }

        public abstract bool EnableMultiplePageItems { get; set; }

        public abstract bool DrilledDown { get; set; }

        public abstract string NumberFormat { get; set; }

        /// <summary>
        /// Both getter and setter are untyped, so the list shape is left to the implementation.
        /// </summary>
        public abstract object VisibleItemsList { get; set; }

        public abstract string Value { get; set; }

        public abstract PivotFieldOrientation Orientation { get; set; }

        public abstract CubeField CubeField
        {
            get;
        }

        /// <summary>
        /// Two overloads: without arguments the whole item collection is returned, and with a name
        /// a single item is returned.
        /// </summary>
        public abstract PivotItems PivotItems();
        public abstract PivotItem PivotItems(string index);
        public abstract string SourceName
        {
            get;
        }

        public abstract Range DataRange
        {
            get;
        }

        /// <summary>
        /// A double here, whereas CubeField.Position is an integer.
        /// </summary>
        public abstract double Position { get; set;  }

        public abstract bool ShowAllItems { get; set; }

        public abstract PivotFieldCalculation Calculation { get; set; }

        /// <summary>
        /// BaseItem and BaseField are untyped and hold the reference item and field used by the
        /// Calculation setting.
        /// </summary>
        public abstract object BaseItem { get; set; }

        public abstract object BaseField { get; set; }
    }
}
