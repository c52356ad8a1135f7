/*
 * Abstract, enumerable collection of the pivot cells in one pivot line, reached through
 * PivotLine.PivotLineCells and read by Count and integer index.
 */
using System.Collections;

namespace Ixvatro.ReportInterface
{
    /// <summary>
    /// 
    /// </summary>
    public abstract class PivotLineCells : IEnumerable
    {
        /// <summary>
        /// Initialize binds the native collection and returns the wrapper, following the same
        /// pattern as PivotLine and PivotLines.
        /// </summary>
        public abstract PivotLineCells Initialize(object pivotLineCells);

        /// <summary>
        /// Gets the number of pivot cells in the set.
        /// </summary>
        /// <value>
        /// Count of all objects in set.
        /// </value>
        public abstract int Count
        { get; }

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <value>
        /// The  index.
        /// </value>
        public abstract PivotCell this[int index]
        { get; }

        /// <summary>
        /// Gets an enumerator that can iterate through all of the pivot cells.
        /// </summary>
        /// <returns>An enumerator that iterates through the collection of pivot cells.
        /// </returns>
        public abstract IEnumerator GetEnumerator();
    }
}
