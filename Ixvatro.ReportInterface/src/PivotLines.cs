/*
 * Abstract collection of pivot lines bound by Initialize, read by integer index, with Count giving
 * its size. PivotCell.PivotRowLine and PivotColumnLine return single lines of the same PivotLine
 * type.
 */
namespace Ixvatro.ReportInterface
{
    /// <summary>
    /// 
    /// </summary>
    public abstract class PivotLines
    {
        public abstract PivotLines Initialize(object pivotLines);

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <value>
        /// The  index.
        /// </value>
        public abstract PivotLine this[int index]
        { get; }

        /// <summary>
        /// Gets the number of pivot lines in the set.
        /// </summary>
        /// <value>
        /// Count of all objects in set.
        /// </value>
        public abstract int Count
        { get; }
    }
}
