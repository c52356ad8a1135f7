/*
 * Reset arguments raised when a VulcanCollection is cleared. They keep the items that were in the
 * collection, which a plain Reset argument cannot carry.
 */
using System.Collections;
using System.Collections.Specialized;

namespace Ixvatro.Utility.Collections
{
    /// <summary>
    /// A Reset change that remembers the items the clear removed.
    /// </summary>
    internal sealed class ClearedCollectionChangedEventArgs : NotifyCollectionChangedEventArgs
    {
        /// <summary>
        /// Creates the Reset arguments for a clear of the given items.
        /// </summary>
        public ClearedCollectionChangedEventArgs(IList clearedItems)
            : base(NotifyCollectionChangedAction.Reset)
        {
            ClearedItems = clearedItems;
        }

        /// <summary>
        /// The items the collection held before it was cleared.
        /// </summary>
        public IList ClearedItems { get; private set; }
    }
}
