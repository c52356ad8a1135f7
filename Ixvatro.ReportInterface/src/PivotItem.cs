/*
 * Abstract wrapper for one item of a pivot field, bound by Initialize. Name, Position and Parent
 * are read-only, while Value, Caption, DrilledDown and Visible can be set, and Parent leads back
 * to the owning PivotField.
 */
namespace Ixvatro.ReportInterface
{
    /// <summary>
    /// 
    /// </summary>
    public abstract class PivotItem
    {
        /// <summary>
        /// Initializes the specified pivot item.
        /// </summary>
        /// <param name="pivotItem">The pivot item.</param>
        /// <returns></returns>
        public abstract PivotItem Initialize(object pivotItem);


        public abstract string Name { get; }

        public abstract int Position { get; }

        public abstract PivotField Parent { get; }


        public abstract string Value { get; set; }

        public abstract bool DrilledDown { get; set; }

        public abstract string Caption { get; set; }

        public abstract bool Visible { get; set; }
    }
}
