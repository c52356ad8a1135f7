/*
 * Arguments of a change to a collection-valued property: the property name plus the action, the
 * items and the indexes of the collection change. Unlike NotifyCollectionChangedEventArgs, a
 * Reset raised by clearing a VulcanCollection still lists the items that were removed, so the undo
 * engine can put them back.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using Ixvatro.Utility.Collections;

namespace Ixvatro.Utility.ComponentModel
{
    /// <summary>
    /// Collection change arguments tagged with the name of the property holding the collection.
    /// </summary>
    public class VulcanCollectionPropertyChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Copies the action, items and indexes of a collection change for the named property.
        /// </summary>
        /// <param name="propertyName">Name of the collection property</param>
        /// <param name="e">The change raised by the collection</param>
        public VulcanCollectionPropertyChangedEventArgs(string propertyName, NotifyCollectionChangedEventArgs e)
        {
            PropertyName = propertyName;
            Action = e.Action;
            NewItems = e.NewItems;
            NewStartingIndex = e.NewStartingIndex;
            OldStartingIndex = e.OldStartingIndex;

            // A clear keeps the removed items on its own argument type, since a Reset argument
            // cannot hold them.
            var cleared = e as ClearedCollectionChangedEventArgs;
            OldItems = cleared != null ? cleared.ClearedItems : e.OldItems;
        }

        /// <summary>
        /// Name of the collection property that changed.
        /// </summary>
        public string PropertyName { get; private set; }

        /// <summary>
        /// The kind of change.
        /// </summary>
        public NotifyCollectionChangedAction Action { get; private set; }

        /// <summary>
        /// Items added or put in by the change, or null.
        /// </summary>
        public IList NewItems { get; private set; }

        /// <summary>
        /// Index at which the new items were placed, or -1.
        /// </summary>
        public int NewStartingIndex { get; private set; }

        /// <summary>
        /// Items removed by the change, including those of a clear, or null.
        /// </summary>
        public IList OldItems { get; private set; }

        /// <summary>
        /// Index at which the old items stood, or -1.
        /// </summary>
        public int OldStartingIndex { get; private set; }
    }
}
