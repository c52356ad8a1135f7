/*
 * Set of distinct items that raises CollectionChanged and PropertyChanged (Count) when an item is
 * added or removed or the set is cleared. Adding an item already present changes nothing and
 * raises nothing; unions and differences go item by item, so each item that joins or leaves is
 * reported.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Ixvatro.Utility.Collections
{
    /// <summary>
    /// A hash set that reports its changes.
    /// </summary>
    /// <typeparam name="T">Type of the items</typeparam>
    public class ObservableHashSet<T> : ICollection<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly HashSet<T> _items = new HashSet<T>();

        /// <summary>
        /// Raised after each change of the set.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Raised for Count after each change of the set.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Number of items in the set.
        /// </summary>
        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Always false.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Adds the item unless it is present; true when it was added.
        /// </summary>
        public bool Add(T item)
        {
            if (!_items.Add(item))
            {
                return false;
            }

            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
            return true;
        }

        void ICollection<T>.Add(T item)
        {
            Add(item);
        }

        /// <summary>
        /// Removes the item; true when it was present.
        /// </summary>
        public bool Remove(T item)
        {
            if (!_items.Remove(item))
            {
                return false;
            }

            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));
            return true;
        }

        /// <summary>
        /// Adds every item of other that the set does not hold yet, each with its own change.
        /// </summary>
        public void UnionWith(IEnumerable<T> other)
        {
            foreach (T item in new List<T>(other))
            {
                Add(item);
            }
        }

        /// <summary>
        /// Removes every item of other that the set holds, each with its own change.
        /// </summary>
        public void ExceptWith(IEnumerable<T> other)
        {
            foreach (T item in new List<T>(other))
            {
                Remove(item);
            }
        }

        /// <summary>
        /// Removes every item with one Reset change.
        /// </summary>
        public void Clear()
        {
            _items.Clear();
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// True when the item is in the set.
        /// </summary>
        public bool Contains(T item)
        {
            return _items.Contains(item);
        }

        /// <summary>
        /// Copies the items into the array from the given index.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
            _items.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Enumerates the items in no particular order.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void OnChanged(NotifyCollectionChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("Count"));
            }
            if (CollectionChanged != null)
            {
                CollectionChanged(this, e);
            }
        }
    }
}
