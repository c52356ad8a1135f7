/*
 * Keeps a reduced dataflow graph, a slice, that holds only the tuples reachable from definitions
 * of the names in TargetIdentifierNames, and updates it through collection-changed events. Adding
 * a name seeds that name's external definitions. Each added definition adds its tuple's origin
 * node and walks its right-hand-side uses, and each use draws an edge from its own definition and
 * pulls that definition in as well. Removal runs the same path in reverse, driven by the counts
 * held in the dictionaries. Definitions whose tuple has no dataflow item park their users until
 * the definition itself is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;

using Ixvatro.Utility.Graph;
using Ixvatro.Utility.Graph.DefaultManagement;

using Ixvatro.Utility.Collections;
using Ixvatro.Flow.FlowFramework.Dataflow.Tuples;
using Ixvatro.Flow.FlowFramework.Dataflow.TupleGraphs;

namespace Ixvatro.Flow.FlowFramework.Dataflow
{
    /// <summary>
    /// Versions are encapsulated in the graph, not the tuple themselves.  Because of the tight coupling 
    /// of Tuples to graphs the two have become increasingly difficult to separate.
    /// 
    /// <para type="rationale">Dataflow versions were moved to the level of the Dataflow Graph as versions
    /// are all but meaningless for the default dataflow graph apart from serving this particular algorithm.</para>
    /// <para type="implementation">For non Control Flow 102 it is only relevant at the level of the slice graph,
    /// before that, any node with a corresponding identical push and pop has meaningless nodes and anti-nodes.
    /// Orphans are not possible in a dataflow graph.</para>
    /// </summary>
    public class DataflowSlice : DataflowGraph
    {
        /// <summary>
        /// Definitions of each tuple that are currently in the slice; a tuple is a key only while
        /// it has at least one, and only then is the slice subscribed to the tuple's left- and
        /// right-hand-side changes.
        /// </summary>
        readonly Dictionary<Tuple, HashSet<Definition>> _tupleDefinitionMappings;
        /// <summary>
        /// Uses per definition that produced an edge; when a definition's set becomes empty during
        /// removal, that definition leaves the slice.
        /// </summary>
        readonly Dictionary<Definition, HashSet<Use>> _definitionUseMappings;
        /// <summary>
        /// Edges created for each use, so that removing a use deletes exactly the edges it added.
        /// </summary>
        readonly Dictionary<Use, HashSet<GraphEdge<IDataflowItem>>> _useEdgeMappings;
        /// <summary>
        /// Users of definitions whose tuple origin is not an IDataflowItem; they wait here until
        /// that definition passes through OnAddDefinition.
        /// </summary>
        readonly Dictionary<Definition, HashSet<Use>> _unmappedPhiDefinitionUsers;

        public DataflowGraph SourceDataflowGraph { get; private set; }
        public TupleDataflowGraph TupleDataflowGraph { get; private set; }

        public ObservableHashSet<string> TargetIdentifierNames { get; private set; }

        /// <summary>
        /// The versioned Dataflow Graph.  Versions are only discarded if they phi
        /// with the same version only as opposed to any other version
        /// </summary>
        /// <param name="tupleDataflowGraph">What we are slicing up</param>
        public DataflowSlice(TupleDataflowGraph tupleDataflowGraph)
            : base(new DefaultGraphManager<IDataflowItem>())
        {
            // Several definitions of one tuple call AddNode with the same origin item, so a
            // repeated add must be accepted without error.
            PermitDuplicateNodeItems = false;
            ErrorOnDuplicateNodeAddAttempt = false;

            _tupleDefinitionMappings = new Dictionary<Tuple, HashSet<Definition>>();
            _definitionUseMappings = new Dictionary<Definition, HashSet<Use>>();
            _useEdgeMappings = new Dictionary<Use, HashSet<GraphEdge<IDataflowItem>>>();
            _unmappedPhiDefinitionUsers = new Dictionary<Definition, HashSet<Use>>();

            TupleDataflowGraph = tupleDataflowGraph;
            // The 'as' cast leaves SourceDataflowGraph null when the source graph is not a
            // DataflowGraph.
            SourceDataflowGraph = (tupleDataflowGraph.AstDataflowGraph.SourceGraph as DataflowGraph);

            TargetIdentifierNames = new ObservableHashSet<string>();
            // This subscription drives the whole slice and is detached in Dispose.
            TargetIdentifierNames.CollectionChanged += TargetIdentifierNames_CollectionChanged;
        }

        void TargetIdentifierNames_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Old items are handled before new ones, so a Replace event drops the old name's
            // definitions before the new name's are seeded.
            if (e.OldItems != null)
            {
                foreach (string oldTargetIdentifierName in e.OldItems)
                {
                    OnRemoveTargetIdentifierName(oldTargetIdentifierName);
                }
            }

            if (e.NewItems != null)
            {
                foreach (string newTargetIdentifierName in e.NewItems)
                {
                    OnAddTargetIdentifierName(newTargetIdentifierName);
                }
            }
        }

        /// <summary>
        /// Only ExternalDefinitions entries seed the slice; all other definitions enter through the
        /// uses these seeds reach. The new Identifier must equal the stored key for the lookup to
        /// match.
        /// </summary>
        protected void OnAddTargetIdentifierName(string targetIdentifierName)
        {
            //Check if we there are any orphan identifiers to turn on which correspond to this
            Identifier identifier = new Identifier(targetIdentifierName);
            if (TupleDataflowGraph.ExternalDefinitions.ContainsKey(identifier))
            {
                foreach (Definition orphanDefinition in TupleDataflowGraph.ExternalDefinitions[identifier])
                {
                    OnAddDefinition(orphanDefinition);
                }
            } 
        }

        /// <summary>
        /// Removing a seed drops its node and releases its right-hand-side uses, which can cascade
        /// to definitions left with no users.
        /// </summary>
        protected void OnRemoveTargetIdentifierName(string targetIdentifierName)
        {
            //Check if we there are any orphan identifiers to turn off which correspond to this
            Identifier identifier = new Identifier(targetIdentifierName);
            if (TupleDataflowGraph.ExternalDefinitions.ContainsKey(identifier))
            {
                foreach (Definition orphanDefinition in TupleDataflowGraph.ExternalDefinitions[identifier])
                {
                    OnRemoveDefinition(orphanDefinition);
                }
            }
        }

        /// <summary>
        /// Raised only for tuples that have a definition in the slice, so a definition added to a
        /// watched tuple joins the slice at once.
        /// </summary>
        void TupleLeftHandSide_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (Definition oldDefinition in e.OldItems)
                {
                    OnRemoveDefinition(oldDefinition);
                }
            }

            if (e.NewItems != null)
            {
                foreach (Definition newDefinition in e.NewItems)
                {
                    OnAddDefinition(newDefinition);
                }
            }
        }

        protected void OnAddDefinition(Definition definition)
        {
            //Check if the tuple already exists
            Tuple tuple = definition.Tuple;

            // The first definition of a tuple subscribes to that tuple; OnRemoveDefinition
            // unsubscribes when the last one goes.
            if (!_tupleDefinitionMappings.ContainsKey(tuple))
            {
                _tupleDefinitionMappings.Add(tuple, new HashSet<Definition>());

                //Setup the tuple event handlers here
                tuple.LeftHandSide.CollectionChanged += TupleLeftHandSide_CollectionChanged;
                tuple.RightHandSide.CollectionChanged += TupleRightHandSide_CollectionChanged;
            }

            // HashSet.Add returns false for a definition already present, which ends cycles: with
            // x from y and y from x, adding x adds y, y's use of x calls OnAddDefinition(x) again,
            // and that call stops here.
            if (_tupleDefinitionMappings[tuple].Add(definition))
            {
                IDataflowItem tupleTargetDataflowItem = tuple.OriginAstNode as IDataflowItem;
                // Tuples whose origin is not an IDataflowItem get no node; their users are linked
                // through the pending map.
                if (tupleTargetDataflowItem != null)
                {
                    AddNode(tupleTargetDataflowItem);
                }

                //Will need to create edges for all of the users of all of the unmapped phi definitions
                HashSet<Use> unmappedPhiUsers = new HashSet<Use>();

                if (_unmappedPhiDefinitionUsers.ContainsKey(definition))
                {
                    unmappedPhiUsers = _unmappedPhiDefinitionUsers[definition];
                    // Pending users are taken out once, so they are linked only on this add.
                    _unmappedPhiDefinitionUsers.Remove(definition);
                }

                foreach (Use use in tuple.RightHandSide)
                {
                    OnAddUse(use);

                    // Each pending user is linked straight to the definitions feeding this tuple.
                    // For p = phi(a, b) read by u, adding p gives u edges from the nodes of a and
                    // b, bypassing the node-less p.
                    foreach (Use unmappedUse in unmappedPhiUsers)
                    {
                        OnAddUse(unmappedUse, use.Definition);
                    }
                }
            }
        }

        protected void OnRemoveDefinition(Definition definition)
        {
            //Check if the tuple still exists
            Tuple tuple = definition.Tuple;

            if (_tupleDefinitionMappings.ContainsKey(tuple))
            {
                // The tuple's node and uses stay while another of its definitions is in the slice.
                if (_tupleDefinitionMappings[tuple].Remove(definition) && _tupleDefinitionMappings[tuple].Count == 0)
                {
                    IDataflowItem tupleTargetDataflowItem = tuple.OriginAstNode as IDataflowItem;
                    if (tupleTargetDataflowItem != null)
                    {
                        RemoveNode(FindNode(tupleTargetDataflowItem));
                    }

                    // Releasing each use can cascade: a definition that loses its last user is
                    // removed in turn.
                    foreach (Use use in tuple.RightHandSide)
                    {
                        OnRemoveUse(use);
                    }
                }

                //Cleanup the tuple event handlers
                if (_tupleDefinitionMappings[tuple].Count == 0)
                {
                    _tupleDefinitionMappings.Remove(tuple);

                    tuple.LeftHandSide.CollectionChanged -= TupleLeftHandSide_CollectionChanged;
                    tuple.RightHandSide.CollectionChanged -= TupleRightHandSide_CollectionChanged;
                }
            }
        }

        /// <summary>
        /// Right-hand-side changes of a watched tuple add or remove edges directly.
        /// </summary>
        void TupleRightHandSide_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (Use oldUse in e.OldItems)
                {
                    OnRemoveUse(oldUse);
                }
            }

            if (e.NewItems != null)
            {
                foreach (Use newUse in e.NewItems)
                {
                    OnAddUse(newUse);
                }
            }
        }

        protected void OnAddUse(Use use)
        {
            // A use with a null definition is ignored by the overload.
            OnAddUse(use, use.Definition);
        }

        protected void OnAddUse(Use use, Definition definition)
        {
            if (definition != null)
            {
                if (!_definitionUseMappings.ContainsKey(definition))
                {
                    _definitionUseMappings.Add(definition, new HashSet<Use>());
                }

                // The count is read before CreateNewEdge adds the use. Zero means the definition
                // has no recorded user yet, so it is pulled into the slice afterwards, which is
                // how the slice grows backwards along definition chains.
                bool newlyAddedDefinition = _definitionUseMappings[definition].Count == 0;
                CreateNewEdge(definition, use);

                if (newlyAddedDefinition)
                    OnAddDefinition(definition);
            }
        }

        protected void OnRemoveUse(Use use)
        {
            if (use.Definition != null)
            {
                if (_definitionUseMappings.ContainsKey(use.Definition))
                {
                    // The use is taken out before the count check, so the definition is removed
                    // only when this was its last recorded user.
                    _definitionUseMappings[use.Definition].Remove(use);

                    //Only if there are no remaining users should we remove the dataflow item definition
                    if (_definitionUseMappings[use.Definition].Count == 0)
                    {
                        OnRemoveDefinition(use.Definition);
                    }

                    if (_useEdgeMappings.ContainsKey(use))
                    {
                        foreach (GraphEdge<IDataflowItem> edge in _useEdgeMappings[use])
                        {
                            RemoveEdge(edge);
                        }

                        _useEdgeMappings.Remove(use);
                    }
                }

                // An empty pending set is removed so that OnAddDefinition never finds a stale key.
                if (_unmappedPhiDefinitionUsers.ContainsKey(use.Definition))
                {
                    _unmappedPhiDefinitionUsers[use.Definition].Remove(use);

                    if (_unmappedPhiDefinitionUsers[use.Definition].Count == 0)
                    {
                        _unmappedPhiDefinitionUsers.Remove(use.Definition);
                    }
                }
            }
        }

        void CreateNewEdge(Definition definition, Use use)
        {
            // Either origin may lack an IDataflowItem; such a pair makes no edge.
            IDataflowItem definitionDataflowItem = definition.Tuple.OriginAstNode as IDataflowItem;
            IDataflowItem useDataflowItem = use.Tuple.OriginAstNode as IDataflowItem;

            //If for whatever reason one of the items isn't a graph edge we'll quietly pass.

            //One issue with this approach as described is that it implies that the Use Definition is also in the graph.
            //The slice handles the likelihood that a Hat Definition isn't in the primary dataflow graph by saving it in a cache
            //and mapping as and when it comes in from OnAddDefinition.

            //If the definition is not an item then we still need to keep track in order to create the correct mappings downstream
            if (definitionDataflowItem == null)
            {
                if (!_unmappedPhiDefinitionUsers.ContainsKey(definition))
                {
                    // The definition has no node, so its user is kept pending for a later
                    // OnAddDefinition.
                    _unmappedPhiDefinitionUsers.Add(definition, new HashSet<Use>());
                }

                _unmappedPhiDefinitionUsers[definition].Add(use);
            }

            // A use without an item gets neither an edge nor a pending entry.
            if (definitionDataflowItem != null && useDataflowItem != null)
            {
                //Make sure it's not just a self reference
                if (definitionDataflowItem != useDataflowItem && _definitionUseMappings[definition].Add(use))
                {
                    GraphEdge<IDataflowItem> edge = AddEdge(definitionDataflowItem, useDataflowItem);

                    if (!_useEdgeMappings.ContainsKey(use))
                    {
                        _useEdgeMappings.Add(use, new HashSet<GraphEdge<IDataflowItem>>());
                    }

                    _useEdgeMappings[use].Add(edge);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // After detaching, edits to TargetIdentifierNames no longer change the graph.
            TargetIdentifierNames.CollectionChanged -= TargetIdentifierNames_CollectionChanged;

            foreach (Tuple tuple in _tupleDefinitionMappings.Keys)
            {
                tuple.LeftHandSide.CollectionChanged -= TupleLeftHandSide_CollectionChanged;
                tuple.RightHandSide.CollectionChanged -= TupleRightHandSide_CollectionChanged;
            }
        }
    }
}
