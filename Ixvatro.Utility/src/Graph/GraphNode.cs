/*
 * Node of a directed graph holding one item. It knows its incoming and outgoing edges, whether it
 * is a root (no incoming edge) or a leaf (no outgoing edge), and its dominators: the nodes that lie
 * on every path from a root to it (DominatedBy, itself excluded) and the closest of them
 * (ImmediatelyDominatedBy). The graph keeps these up to date as it changes.
 */
using System.Collections.Generic;
using Ixvatro.Utility.Collections;

namespace Ixvatro.Utility.Graph
{
    /// <summary>
    /// Node of a graph with its edges and dominators.
    /// </summary>
    /// <typeparam name="T">Type of the item held by the node</typeparam>
    public class GraphNode<T>
    {
        /// <summary>
        /// Creates the node holding item in graph; the graph adds it to its node list.
        /// </summary>
        public GraphNode(Graph<T> graph, T item)
        {
            Graph = graph;
            Item = item;
            IncomingEdges = new List<GraphEdge<T>>();
            OutgoingEdges = new List<GraphEdge<T>>();
            DominatedBy = new ObservableHashSet<GraphNode<T>>();
        }

        /// <summary>
        /// The graph the node belongs to.
        /// </summary>
        public Graph<T> Graph { get; private set; }

        /// <summary>
        /// The item held by the node.
        /// </summary>
        public T Item { get; private set; }

        /// <summary>
        /// Edges that enter the node.
        /// </summary>
        public IList<GraphEdge<T>> IncomingEdges { get; private set; }

        /// <summary>
        /// Edges that leave the node.
        /// </summary>
        public IList<GraphEdge<T>> OutgoingEdges { get; private set; }

        /// <summary>
        /// True when no edge enters the node.
        /// </summary>
        public bool IsRootNode
        {
            get { return IncomingEdges.Count == 0; }
        }

        /// <summary>
        /// True when no edge leaves the node.
        /// </summary>
        public bool IsLeafNode
        {
            get { return OutgoingEdges.Count == 0; }
        }

        /// <summary>
        /// The nodes other than this one that lie on every path from a root to this node.
        /// </summary>
        public ObservableHashSet<GraphNode<T>> DominatedBy { get; private set; }

        /// <summary>
        /// The dominator closest to this node, or null for a root or an unreachable node.
        /// </summary>
        public GraphNode<T> ImmediatelyDominatedBy { get; internal set; }
    }
}
