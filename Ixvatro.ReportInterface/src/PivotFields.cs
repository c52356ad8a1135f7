/*
 * Abstract, enumerable collection of pivot fields bound by Initialize, with Count and lookups by
 * integer or string index.
 */
using System.Collections;
using System.Collections.Generic;

namespace Ixvatro.ReportInterface
{
    /// <summary>
    /// 
    /// </summary>
    public abstract class PivotFields : IEnumerable
    {
        /// <summary>
        /// Initializes the specified pivot fields.
        /// </summary>
        /// <param name="pivotFields">The pivot fields.</param>
        /// <returns></returns>
        public abstract PivotFields Initialize(object pivotFields);

        /// <summary>
        /// Count together with the integer indexer lets callers loop by position instead of
        /// enumerating.
        /// </summary>
        public abstract int Count
        {
            get;
        }

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <value>
        /// The  index.
        /// </value>
        public abstract PivotField this[int index]
        {
            get;
        }
        public abstract PivotField this[string index]
        {
            get;
        }

        /// <summary>
        /// Gets an enumerator that can iterate through the pivot fields.
        /// </summary>
        /// <returns>An enumerator that iterates through the collection of pivot fields.
        /// </returns>
        public abstract IEnumerator GetEnumerator();
    }
}
