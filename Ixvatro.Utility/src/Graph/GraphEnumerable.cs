/*
 * Lazy walk over everything reachable from a start item through a successor function, breadth
 * first or depth first. The start item itself is not yielded, and each item is yielded once even
 * when it can be reached along several paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ixvatro.Utility.Graph
{
    /// <summary>
    /// Enumerates the items reachable from a start item.
    /// </summary>
    /// <typeparam name="TItem">Type of the walked items</typeparam>
    /// <typeparam name="TSuccessor">Type of the successors returned for an item</typeparam>
    public class GraphEnumerable<TItem, TSuccessor> : IEnumerable<TItem> where TSuccessor : TItem
    {
        private readonly TItem _start;
        private readonly GraphSearchAlgorithm _algorithm;
        private readonly Func<TItem, IEnumerable<TSuccessor>> _successors;

        /// <summary>
        /// Sets up a walk from start that asks successors for the next items of each item.
        /// </summary>
        public GraphEnumerable(TItem start, GraphSearchAlgorithm algorithm, Func<TItem, IEnumerable<TSuccessor>> successors)
        {
            _start = start;
            _algorithm = algorithm;
            _successors = successors;
        }

        /// <summary>
        /// Walks the graph afresh on each call.
        /// </summary>
        public IEnumerator<TItem> GetEnumerator()
        {
            var visited = new HashSet<object>(new ReferenceComparer());
            var pending = new LinkedList<TItem>();
            visited.Add(_start);
            Expand(_start, pending, visited);

            while (pending.Count > 0)
            {
                TItem item = pending.First.Value;
                pending.RemoveFirst();
                yield return item;
                Expand(item, pending, visited);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Queues the unvisited successors of item: at the back breadth first, at the front (in
        /// their own order) depth first.
        /// </summary>
        private void Expand(TItem item, LinkedList<TItem> pending, HashSet<object> visited)
        {
            IEnumerable<TSuccessor> successors = _successors(item);
            if (successors == null)
            {
                return;
            }

            LinkedListNode<TItem> insertAfter = null;
            foreach (TSuccessor successor in successors)
            {
                if (successor == null || !visited.Add(successor))
                {
                    continue;
                }

                if (_algorithm == GraphSearchAlgorithm.BreadthFirst)
                {
                    pending.AddLast(successor);
                }
                else
                {
                    insertAfter = insertAfter == null ? pending.AddFirst(successor) : pending.AddAfter(insertAfter, successor);
                }
            }
        }

        /// <summary>
        /// Compares items by reference, so items with their own equality are still told apart.
        /// </summary>
        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
