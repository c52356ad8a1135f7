/*
 * Builds one flat graph that mirrors a dataflow graph together with every nested graph, and keeps
 * it in sync by subscribing to each graph's node, root, leaf and edge collections. A plain node is
 * copied as a single node. A node whose item is a graph with a root container becomes a prologue
 * and epilogue pair, with that graph's contents flattened between them. Two dictionaries map
 * source nodes and containers to these pairs, and the edge, root and leaf handlers look up both
 * ends there, so a node must be mapped before any edge that uses it. Dispose detaches the handlers
 * from every graph still tracked.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Graph;
using Ixvatro.Utility.Graph.DefaultManagement;

namespace Ixvatro.Flow.FlowFramework.Dataflow
{
    public class FlattenedDataflowGraph : DataflowGraph
    {
        /// <summary>
        /// Every graph currently subscribed to, so Dispose can detach from all of them.
        /// </summary>
        readonly List<DataflowGraph> _dataflowGraphs;
        /// <summary>
        /// Prologue and epilogue pair for each nested graph's root container, used to link that
        /// graph's roots and leaves.
        /// </summary>
        readonly Dictionary<IDataflowItem, GraphNodePair> _containerToPair;
        /// <summary>
        /// Pair for each source node. For a plain node both ends are the same flat node. For a
        /// nested graph the ends are its prologue and epilogue, so incoming edges reach the
        /// prologue and outgoing edges leave the epilogue.
        /// </summary>
        readonly Dictionary<GraphNode<IDataflowItem>, GraphNodePair> _sourceNodeToPair;

        /// <summary>
        /// The graph this one flattens.
        /// </summary>
        public DataflowGraph SourceGraph { get; private set; }

        public FlattenedDataflowGraph(DataflowGraph dataflowGraph)
            : base(new DefaultGraphManager<IDataflowItem>())
        {
            PermitDuplicateNodeItems = false;
            ErrorOnDuplicateNodeAddAttempt = false;

            _containerToPair = new Dictionary<IDataflowItem, GraphNodePair>();
            _sourceNodeToPair = new Dictionary<GraphNode<IDataflowItem>, GraphNodePair>();
            _dataflowGraphs = new List<DataflowGraph>();
            SourceGraph = dataflowGraph;

            // The top graph gets null prefix and suffix, so its roots and leaves get no container
            // edges, and it has no pair of its own.
            OnAddDataflowGraph(dataflowGraph, null, null);
        }

        /// <summary>
        /// Nodes are handled before edges so every edge end already has a pair. Nested graphs are
        /// handled recursively inside the node step. Handlers are attached only after existing
        /// items are copied, so no item is added twice.
        /// </summary>
        void OnAddDataflowGraph(DataflowGraph dataflowGraph,
                                GraphNode<IDataflowItem> prefix,
                                GraphNode<IDataflowItem> suffix)
        {
            foreach (GraphNode<IDataflowItem> node in dataflowGraph.Nodes)
            {
                OnAddDataflowGraphNode(node);

                // The prefix and suffix are only tested for null; non-null means this is a nested
                // graph whose roots and leaves are linked to its container pair.
                if (node.IsRootNode && prefix != null)
                    OnAddRootNode(dataflowGraph, node);

                if (node.IsLeafNode && suffix != null)
                    OnAddLeafNode(dataflowGraph, node);
            }

            dataflowGraph.Nodes.CollectionChanged += Nodes_CollectionChanged;
            dataflowGraph.RootNodes.CollectionChanged += RootNodes_CollectionChanged;
            dataflowGraph.LeafNodes.CollectionChanged += LeafNodes_CollectionChanged;

            foreach (GraphEdge<IDataflowItem> edge in dataflowGraph.Edges)
                OnAddDataflowGraphEdge(edge);

            // Edge subscription comes after the existing edges are copied, matching the node step
            // above.
            dataflowGraph.Edges.CollectionChanged += Edges_CollectionChanged;

            _dataflowGraphs.Add(dataflowGraph);
        }

        void Nodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Old items are removed before new ones are added, so a replace removes the previous
            // node first.
            if (e.OldItems != null)
                foreach (GraphNode<IDataflowItem> node in e.OldItems)
                    OnRemoveDataflowGraphNode(node);

            if (e.NewItems != null)
            {
                foreach (GraphNode<IDataflowItem> node in e.NewItems)
                    OnAddDataflowGraphNode(node);
            }
        }

        void Edges_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (GraphEdge<IDataflowItem> edge in e.OldItems)
                    OnRemoveDataflowGraphEdge(edge);

            if (e.NewItems != null)
                foreach (GraphEdge<IDataflowItem> edge in e.NewItems)
                    OnAddDataflowGraphEdge(edge);
        }

        void RootNodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // One handler serves every subscribed graph; the sender collection's Graph identifies
            // which graph's roots changed.
            var gnc = sender as GraphNodeCollection<IDataflowItem>;
            var dataflowGraph = gnc.Graph as DataflowGraph;

            if (e.OldItems != null)
                foreach (GraphNode<IDataflowItem> node in e.OldItems)
                    OnRemoveRootNode(dataflowGraph, node);

            if (e.NewItems != null)
                foreach (GraphNode<IDataflowItem> node in e.NewItems)
                    OnAddRootNode(dataflowGraph, node);
        }

        void LeafNodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var gnc = sender as GraphNodeCollection<IDataflowItem>;
            var dataflowGraph = gnc.Graph as DataflowGraph;

            if (e.OldItems != null)
                foreach (GraphNode<IDataflowItem> node in e.OldItems)
                    OnRemoveLeafNode(dataflowGraph, node);

            if (e.NewItems != null)
                foreach (GraphNode<IDataflowItem> node in e.NewItems)
                    OnAddLeafNode(dataflowGraph, node);
        }

        /// <summary>
        /// Undoes OnAddDataflowGraph. Removing a node that holds a nested graph recurses into that
        /// graph, and then this graph's handlers are detached.
        /// </summary>
        void OnRemoveDataflowGraph(DataflowGraph dataflowGraph)
        {
            foreach (GraphNode<IDataflowItem> node in dataflowGraph.Nodes)
                OnRemoveDataflowGraphNode(node);

            dataflowGraph.Nodes.CollectionChanged -= Nodes_CollectionChanged;
            dataflowGraph.RootNodes.CollectionChanged -= RootNodes_CollectionChanged;
            dataflowGraph.LeafNodes.CollectionChanged -= LeafNodes_CollectionChanged;
            dataflowGraph.Edges.CollectionChanged -= Edges_CollectionChanged;

            _dataflowGraphs.Remove(dataflowGraph);
        }

        void OnAddDataflowGraphNode(GraphNode<IDataflowItem> dataflowGraphNode)
        {
            GraphNodePair nodePair;
            // Example: outer nodes x and G, where G is a graph with container C holding y→z. The
            // flat graph gets x, Prologue(C), y, z and Epilogue(C), with edges Prologue→y, y→z and
            // z→Epilogue; an outer edge x→G becomes x→Prologue(C).
            var dataflowGraph = dataflowGraphNode.Item as DataflowGraph;

            if (dataflowGraph != null && dataflowGraph.RootContainer != null)
            {
                GraphNode<IDataflowItem> source = AddNode(new ContainerPrologueDataflowAstNode(dataflowGraph.RootContainer));
                GraphNode<IDataflowItem> sink = AddNode(new ContainerEpilogueDataflowAstNode(dataflowGraph.RootContainer));

                nodePair = new GraphNodePair(source, sink);
                // The container pair is stored before the recursive call, because linking the
                // nested roots and leaves during that call looks it up.
                _containerToPair[dataflowGraph.RootContainer] = nodePair;

                OnAddDataflowGraph(dataflowGraph, source, sink);
            }
            else
            {
                GraphNode<IDataflowItem> singleSourceAndSinkNode = AddNode(dataflowGraphNode.Item);
                nodePair = new GraphNodePair(singleSourceAndSinkNode, singleSourceAndSinkNode);
            }

            // The source node's pair is stored after the nested graph is flattened; an
            // already-mapped node is overwritten.
            _sourceNodeToPair[dataflowGraphNode] = nodePair;
        }

        void OnRemoveDataflowGraphNode(GraphNode<IDataflowItem> dataflowGraphNode)
        {
            var dataflowGraph = dataflowGraphNode.Item as DataflowGraph;

            // Nested graphs are unmapped only if they were mapped. Any other node is found by its
            // item and removed as a single flat node.
            if (dataflowGraph != null && dataflowGraph.RootContainer != null && _sourceNodeToPair.ContainsKey(dataflowGraphNode))
            {
                GraphNodePair nodePair = _sourceNodeToPair[dataflowGraphNode];

                RemoveNode(nodePair.Source);
                RemoveNode(nodePair.Sink);
                _containerToPair.Remove(dataflowGraph.RootContainer);
                _sourceNodeToPair.Remove(dataflowGraphNode);

                OnRemoveDataflowGraph(dataflowGraph);
            }
            else
            {
                RemoveNode(FindNode(dataflowGraphNode.Item));
            }
        }

        /// <summary>
        /// The base clears the root container first; then each tracked graph is detached, but the
        /// tracking list and maps are left as they are.
        /// </summary>
        protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

		    if (disposing)
		    {
		        foreach (DataflowGraph dataflowGraph in _dataflowGraphs)
		        {
		            dataflowGraph.Nodes.CollectionChanged -= Nodes_CollectionChanged;
                    dataflowGraph.RootNodes.CollectionChanged -= RootNodes_CollectionChanged;
                    dataflowGraph.LeafNodes.CollectionChanged -= LeafNodes_CollectionChanged;
                    dataflowGraph.Edges.CollectionChanged -= Edges_CollectionChanged;
		        }
		    }
		}

        void OnAddDataflowGraphEdge(GraphEdge<IDataflowItem> dataflowGraphEdge)
        {
            // Both ends must already be mapped, or the dictionary indexer throws
            // KeyNotFoundException.
            GraphNodePair sourcePair = _sourceNodeToPair[dataflowGraphEdge.Source];
            GraphNodePair sinkPair = _sourceNodeToPair[dataflowGraphEdge.Sink];

            // The flat edge runs from the source's exit end to the sink's entry end and keeps the
            // original label and end data.
            AddEdge(new GraphEdge<IDataflowItem>(sourcePair.Sink, sinkPair.Source, 
                dataflowGraphEdge.Label, dataflowGraphEdge.SourceData, dataflowGraphEdge.SinkData));
        }

        void OnRemoveDataflowGraphEdge(GraphEdge<IDataflowItem> dataflowGraphEdge)
        {
            GraphNodePair sourcePair = _sourceNodeToPair[dataflowGraphEdge.Source];
            GraphNodePair sinkPair = _sourceNodeToPair[dataflowGraphEdge.Sink];

            // The flat edge is found by its two end nodes, using the same end choice as
            // OnAddDataflowGraphEdge, together with its label and end data.
            GraphEdge<IDataflowItem> flatEdge = null;
            foreach (GraphEdge<IDataflowItem> edge in Edges)
            {
                if (edge.Source == sourcePair.Sink && edge.Sink == sinkPair.Source &&
                    Equals(edge.Label, dataflowGraphEdge.Label) &&
                    Equals(edge.SourceData, dataflowGraphEdge.SourceData) &&
                    Equals(edge.SinkData, dataflowGraphEdge.SinkData))
                {
                    flatEdge = edge;
                    break;
                }
            }
            RemoveEdge(flatEdge ?? FindEdge(sourcePair.Sink, sinkPair.Source));
        }

        void OnAddRootNode(DataflowGraph dataflowGraph, GraphNode<IDataflowItem> rootNode)
        {
            if (dataflowGraph.RootContainer != null && _containerToPair.ContainsKey(dataflowGraph.RootContainer))
            {
                // The container must already have a pair; OnAddDataflowGraphNode stores it before
                // the nested graph is added.
                GraphNodePair containerPair = _containerToPair[dataflowGraph.RootContainer];
                GraphNodePair nodePair = _sourceNodeToPair[rootNode];

                // A root of a nested graph is entered from the container's prologue.
                AddEdge(containerPair.Source, nodePair.Source);
            }
        }

        void OnRemoveRootNode(DataflowGraph dataflowGraph, GraphNode<IDataflowItem> rootNode)
        {
            if (dataflowGraph.RootContainer != null && _containerToPair.ContainsKey(dataflowGraph.RootContainer))
            {
                GraphNodePair containerPair = _containerToPair[dataflowGraph.RootContainer];
                GraphNodePair nodePair = _sourceNodeToPair[rootNode];

                // Removes the prologue-to-root edge added by OnAddRootNode.
                RemoveEdge(FindEdge(containerPair.Source, nodePair.Source));
            }
        }

        void OnAddLeafNode(DataflowGraph dataflowGraph, GraphNode<IDataflowItem> leafNode)
        {
            if (dataflowGraph.RootContainer != null && _containerToPair.ContainsKey(dataflowGraph.RootContainer))
            {
                GraphNodePair containerPair = _containerToPair[dataflowGraph.RootContainer];
                GraphNodePair nodePair = _sourceNodeToPair[leafNode];

                // A leaf of a nested graph exits into the container's epilogue.
                AddEdge(nodePair.Sink, containerPair.Sink);
            }
        }

        void OnRemoveLeafNode(DataflowGraph dataflowGraph, GraphNode<IDataflowItem> leafNode)
        {
            if (dataflowGraph.RootContainer != null && _containerToPair.ContainsKey(dataflowGraph.RootContainer))
            {
                GraphNodePair containerPair = _containerToPair[dataflowGraph.RootContainer];
                GraphNodePair nodePair = _sourceNodeToPair[leafNode];

                // Removes the leaf-to-epilogue edge added by OnAddLeafNode.
                RemoveEdge(FindEdge(nodePair.Sink, containerPair.Sink));
            }
        }
    }
}
