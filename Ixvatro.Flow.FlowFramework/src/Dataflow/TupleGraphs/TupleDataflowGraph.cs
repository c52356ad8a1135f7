/*
 * Graph of basic blocks of tuple sequences built for a flattened dataflow graph of model items.
 * ExternalDefinitions gathers, by identifier, the definitions the blocks leave for readers outside
 * the graph, following each block's own external definitions as they change.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Ixvatro.Flow.FlowFramework.Dataflow.Tuples;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Graph;

namespace Ixvatro.Flow.FlowFramework.Dataflow.TupleGraphs
{
    public class TupleDataflowGraph : Graph<BasicBlock<TupleSequence>>
    {
        public TupleDataflowGraph(FlattenedDataflowGraph astDataflowGraph)
            : base(new TupleDataflowGraphManager())
        {
            AstDataflowGraph = astDataflowGraph;
            ExternalDefinitions = new ObservableDictionary<Identifier, ObservableHashSet<Definition>>();
            // Nodes added after this subscription are folded into ExternalDefinitions, both the
            // entries they hold on arrival and the entries they gain later.
            Nodes.CollectionChanged += Nodes_CollectionChanged;
        }

        /// <summary>
        /// The flattened graph of model items the blocks were built for.
        /// </summary>
        public FlattenedDataflowGraph AstDataflowGraph { get; private set; }

        /// <summary>
        /// Maps each identifier to the union of the matching definition sets of the graph's nodes,
        /// so a definition supplied by two nodes appears once.
        /// </summary>
        public ObservableDictionary<Identifier, ObservableHashSet<Definition>> ExternalDefinitions { get; private set; }

        private void Nodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                // OfType skips any node that is not a TupleDataflowGraphNode;
                // TupleDataflowGraphManager creates nodes of that type.
                foreach (TupleDataflowGraphNode node in e.NewItems.OfType<TupleDataflowGraphNode>())
                {
                    // A node's existing entries are merged before the handler is attached, so
                    // entries that arrive later are only picked up through the event.
                    foreach (KeyValuePair<Identifier, ObservableHashSet<Definition>> entry in node.ExternalDefinitions)
                    {
                        AddExternalDefinitions(entry.Key, entry.Value);
                    }

                    node.ExternalDefinitions.CollectionChanged += NodeExternalDefinitions_CollectionChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (TupleDataflowGraphNode node in e.OldItems.OfType<TupleDataflowGraphNode>())
                {
                    // Detaching comes first, so the departed node's later changes no longer reach
                    // this graph; its definitions are then subtracted identifier by identifier.
                    node.ExternalDefinitions.CollectionChanged -= NodeExternalDefinitions_CollectionChanged;
                    foreach (KeyValuePair<Identifier, ObservableHashSet<Definition>> entry in node.ExternalDefinitions)
                    {
                        // An identifier's key stays in ExternalDefinitions even when subtraction
                        // leaves its set empty.
                        if (ExternalDefinitions.ContainsKey(entry.Key))
                        {
                            ExternalDefinitions[entry.Key].ExceptWith(entry.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only added entries are merged here; entries removed from or replaced in a node's
        /// dictionary are not subtracted.
        /// </summary>
        private void NodeExternalDefinitions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (KeyValuePair<Identifier, ObservableHashSet<Definition>> entry in e.NewItems)
                {
                    AddExternalDefinitions(entry.Key, entry.Value);
                }
            }
        }

        /// <summary>
        /// The set for an identifier is created on first use, so a caller can merge into an
        /// identifier not seen before; UnionWith then ignores definitions already present.
        /// </summary>
        private void AddExternalDefinitions(Identifier identifier, IEnumerable<Definition> definitions)
        {
            if (!ExternalDefinitions.ContainsKey(identifier))
            {
                ExternalDefinitions.Add(identifier, new ObservableHashSet<Definition>());
            }

            ExternalDefinitions[identifier].UnionWith(definitions);
        }
    }
}
