/*
 * Directed graph of items. Nodes are made by the graph manager, edges join two nodes, and the node
 * and edge lists are observable, as are the lists of root nodes (no incoming edge) and leaf nodes
 * (no outgoing edge). After every change the dominators of all nodes are computed again from the
 * roots, and each node's DominatedBy set is updated in place so its change events show exactly
 * what moved. Whether one item may be held by several nodes is a setting; a refused duplicate
 * either throws or gives back the existing node.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Ixvatro.Utility.Graph
{
    /// <summary>
    /// Directed graph with observable nodes, edges, roots, leaves and dominators.
    /// </summary>
    /// <typeparam name="T">Type of the items held by the nodes</typeparam>
    public class Graph<T>
    {
        private readonly IGraphManager<T> _graphManager;

        /// <summary>
        /// Creates an empty graph whose nodes are made by graphManager.
        /// </summary>
        public Graph(IGraphManager<T> graphManager)
        {
            _graphManager = graphManager;
            Nodes = new GraphNodeCollection<T>(this);
            RootNodes = new GraphNodeCollection<T>(this);
            LeafNodes = new GraphNodeCollection<T>(this);
            Edges = new ObservableCollection<GraphEdge<T>>();
            PermitDuplicateNodeItems = true;
        }

        /// <summary>
        /// All nodes, in the order they were added.
        /// </summary>
        public GraphNodeCollection<T> Nodes { get; private set; }

        /// <summary>
        /// Nodes that no edge enters.
        /// </summary>
        public GraphNodeCollection<T> RootNodes { get; private set; }

        /// <summary>
        /// Nodes that no edge leaves.
        /// </summary>
        public GraphNodeCollection<T> LeafNodes { get; private set; }

        /// <summary>
        /// All edges, in the order they were added.
        /// </summary>
        public ObservableCollection<GraphEdge<T>> Edges { get; private set; }

        /// <summary>
        /// When false, an item may be held by one node only.
        /// </summary>
        public bool PermitDuplicateNodeItems { get; set; }

        /// <summary>
        /// When duplicates are not permitted: true throws on a second add of an item, false gives
        /// back the node that already holds it.
        /// </summary>
        public bool ErrorOnDuplicateNodeAddAttempt { get; set; }

        /// <summary>
        /// Adds a node holding item; a new node is both a root and a leaf.
        /// </summary>
        public GraphNode<T> AddNode(T item)
        {
            if (!PermitDuplicateNodeItems)
            {
                GraphNode<T> existing = FindNode(item);
                if (existing != null)
                {
                    if (ErrorOnDuplicateNodeAddAttempt)
                    {
                        throw new InvalidOperationException("The graph already holds a node for this item.");
                    }

                    return existing;
                }
            }

            GraphNode<T> node = _graphManager.CreateNode(this, item);
            Nodes.Add(node);
            RootNodes.Add(node);
            LeafNodes.Add(node);
            UpdateDominators();
            return node;
        }

        /// <summary>
        /// Removes node and every edge that touches it; null or a foreign node is ignored.
        /// </summary>
        public void RemoveNode(GraphNode<T> node)
        {
            if (node == null || !Nodes.Contains(node))
            {
                return;
            }

            foreach (GraphEdge<T> edge in node.IncomingEdges.Concat(node.OutgoingEdges).ToList())
            {
                DetachEdge(edge);
            }

            RootNodes.Remove(node);
            LeafNodes.Remove(node);
            Nodes.Remove(node);
            foreach (GraphNode<T> dominator in node.DominatedBy.ToList())
            {
                node.DominatedBy.Remove(dominator);
            }

            node.ImmediatelyDominatedBy = null;
            UpdateDominators();
        }

        /// <summary>
        /// The first node holding item, or null.
        /// </summary>
        public GraphNode<T> FindNode(T item)
        {
            return Nodes.FirstOrDefault(node => EqualityComparer<T>.Default.Equals(node.Item, item));
        }

        /// <summary>
        /// Adds an edge from the node of source to the node of sink, adding either node when the
        /// item has none yet.
        /// </summary>
        public GraphEdge<T> AddEdge(T source, T sink)
        {
            GraphNode<T> sourceNode = FindNode(source) ?? AddNode(source);
            GraphNode<T> sinkNode = FindNode(sink) ?? AddNode(sink);
            return AddEdge(sourceNode, sinkNode);
        }

        /// <summary>
        /// Adds an edge from source to sink with no label or data.
        /// </summary>
        public GraphEdge<T> AddEdge(GraphNode<T> source, GraphNode<T> sink)
        {
            return AddEdge(new GraphEdge<T>(source, sink, null, null, null));
        }

        /// <summary>
        /// Adds the given edge; both of its nodes must belong to this graph.
        /// </summary>
        public GraphEdge<T> AddEdge(GraphEdge<T> edge)
        {
            if (!Nodes.Contains(edge.Source) || !Nodes.Contains(edge.Sink))
            {
                throw new InvalidOperationException("Both nodes of an edge must belong to the graph.");
            }

            edge.Source.OutgoingEdges.Add(edge);
            edge.Sink.IncomingEdges.Add(edge);
            LeafNodes.Remove(edge.Source);
            RootNodes.Remove(edge.Sink);
            Edges.Add(edge);
            UpdateDominators();
            return edge;
        }

        /// <summary>
        /// Removes the edge; null or a foreign edge is ignored.
        /// </summary>
        public void RemoveEdge(GraphEdge<T> edge)
        {
            if (edge == null || !Edges.Contains(edge))
            {
                return;
            }

            DetachEdge(edge);
            UpdateDominators();
        }

        /// <summary>
        /// The first edge from source to sink, or null.
        /// </summary>
        public GraphEdge<T> FindEdge(GraphNode<T> source, GraphNode<T> sink)
        {
            return source == null ? null : source.OutgoingEdges.FirstOrDefault(edge => edge.Sink == sink);
        }

        /// <summary>
        /// Unlinks an edge and puts its ends back among the roots or leaves when it was their last.
        /// </summary>
        private void DetachEdge(GraphEdge<T> edge)
        {
            edge.Source.OutgoingEdges.Remove(edge);
            edge.Sink.IncomingEdges.Remove(edge);
            Edges.Remove(edge);

            if (edge.Source.IsLeafNode && !LeafNodes.Contains(edge.Source))
            {
                LeafNodes.Add(edge.Source);
            }

            if (edge.Sink.IsRootNode && !RootNodes.Contains(edge.Sink))
            {
                RootNodes.Add(edge.Sink);
            }
        }

        /// <summary>
        /// Computes the dominators of every node by the iterative data-flow method, the roots
        /// sharing one virtual entry, and brings each DominatedBy set and immediate dominator up
        /// to date. Nodes that no root reaches get no dominators.
        /// </summary>
        private void UpdateDominators()
        {
            var reachable = new HashSet<GraphNode<T>>();
            var order = new List<GraphNode<T>>();
            var queue = new Queue<GraphNode<T>>(RootNodes);
            foreach (GraphNode<T> root in RootNodes)
            {
                reachable.Add(root);
            }

            while (queue.Count > 0)
            {
                GraphNode<T> node = queue.Dequeue();
                order.Add(node);
                foreach (GraphEdge<T> edge in node.OutgoingEdges)
                {
                    if (reachable.Add(edge.Sink))
                    {
                        queue.Enqueue(edge.Sink);
                    }
                }
            }

            // Each set includes the node itself while computing; it is dropped when published.
            var dominators = new Dictionary<GraphNode<T>, HashSet<GraphNode<T>>>();
            foreach (GraphNode<T> node in order)
            {
                dominators[node] = node.IsRootNode ? new HashSet<GraphNode<T>> { node } : new HashSet<GraphNode<T>>(order);
            }

            bool changed = true;
            while (changed)
            {
                changed = false;
                foreach (GraphNode<T> node in order)
                {
                    if (node.IsRootNode)
                    {
                        continue;
                    }

                    HashSet<GraphNode<T>> next = null;
                    foreach (GraphEdge<T> edge in node.IncomingEdges)
                    {
                        if (!dominators.ContainsKey(edge.Source))
                        {
                            continue;
                        }

                        if (next == null)
                        {
                            next = new HashSet<GraphNode<T>>(dominators[edge.Source]);
                        }
                        else
                        {
                            next.IntersectWith(dominators[edge.Source]);
                        }
                    }

                    next = next ?? new HashSet<GraphNode<T>>();
                    next.Add(node);
                    if (!next.SetEquals(dominators[node]))
                    {
                        dominators[node] = next;
                        changed = true;
                    }
                }
            }

            // The immediate dominator is the strict dominator that all the others dominate, that
            // is the one with the most dominators of its own. Every node's is set before any
            // DominatedBy set changes, since DominatedBy's change handlers walk that chain.
            foreach (GraphNode<T> node in Nodes)
            {
                HashSet<GraphNode<T>> all;
                node.ImmediatelyDominatedBy = dominators.TryGetValue(node, out all) ? all.Where(d => d != node).OrderByDescending(d => dominators[d].Count).FirstOrDefault() : null;
            }

            foreach (GraphNode<T> node in Nodes)
            {
                HashSet<GraphNode<T>> strict;
                if (dominators.TryGetValue(node, out strict))
                {
                    strict = new HashSet<GraphNode<T>>(strict);
                    strict.Remove(node);
                }
                else
                {
                    strict = new HashSet<GraphNode<T>>();
                }

                foreach (GraphNode<T> gone in node.DominatedBy.Where(d => !strict.Contains(d)).ToList())
                {
                    node.DominatedBy.Remove(gone);
                }

                foreach (GraphNode<T> added in strict.Where(d => !node.DominatedBy.Contains(d)).ToList())
                {
                    node.DominatedBy.Add(added);
                }
            }
        }
    }
}
