/*
 * Set operations on an ObservableHashSet that go item by item through Add and Remove, so every
 * item that joins or leaves the set is reported.
 */
using System.Collections.Generic;

namespace Ixvatro.Utility.Collections
{
    /// <summary>
    /// Union and difference for observable hash sets.
    /// </summary>
    public static class ObservableHashSetExtensions
    {
        /// <summary>
        /// Adds every item of other that the set does not hold yet.
        /// </summary>
        public static void UnionWith<T>(this ObservableHashSet<T> set, IEnumerable<T> other)
        {
            foreach (T item in new List<T>(other))
            {
                set.Add(item);
            }
        }

        /// <summary>
        /// Removes every item of other that the set holds.
        /// </summary>
        public static void ExceptWith<T>(this ObservableHashSet<T> set, IEnumerable<T> other)
        {
            foreach (T item in new List<T>(other))
            {
                set.Remove(item);
            }
        }
    }
}
