/*
 * Keeps a per-block index of which tuple sequences define and use each identifier, and rewires
 * definitions when the block or its dominators change. The constructor puts the phi sequence first
 * and registers every sequence. After that, the block's collection events send additions and
 * removals through OnAddTupleSequence and OnRemoveTupleSequence. Each registered sequence is
 * watched through its LastIdentifierDefinition, UsedIdentifiers and ExternalDefinitions
 * collections, which feed the node-level views of the same names. When a definition appears in a
 * sequence or in a dominating node, later uses are patched through PatchDefinition, and lookups
 * fall back along the immediate-dominator chain.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Ixvatro.Flow.FlowFramework.Dataflow.TupleProviders;
using Ixvatro.Flow.FlowFramework.Dataflow.Tuples;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Graph;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Flow.FlowFramework.Dataflow.TupleGraphs
{
    public class TupleDataflowGraphNode : GraphNode<BasicBlock<TupleSequence>>
    {
        // maps the provider to the defined/used identifiers in them
        readonly Dictionary<Identifier, HashSet<TupleSequence>> _definedIdentifierTupleProviderMapping;
        /// <summary>
        /// Same shape for uses: each identifier maps to the sequences that use it, and the
        /// identifier stays in UsedIdentifiers while that set is non-empty.
        /// </summary>
        readonly Dictionary<Identifier, HashSet<TupleSequence>> _usedIdentifierTupleProviderMapping;

        /// <summary>
        /// Reverse lookup from a registered sequence's LastIdentifierDefinition dictionary to that
        /// sequence, needed because the change handler only receives the dictionary as sender.
        /// </summary>
        Dictionary<ObservableDictionary<Identifier, Definition>, TupleSequence> _definedIdentifierCollectionToTupleSequenceMapping;
        /// <summary>
        /// Same reverse lookup for each registered sequence's UsedIdentifiers set.
        /// </summary>
        Dictionary<ObservableHashSet<Identifier>, TupleSequence> _usedIdentifierCollectionToTupleSequenceMapping;

        /// <summary>
        /// For each defined identifier, the sequence with the highest index in Item that defines
        /// it; its definition is the one exposed in LastIdentifierDefinition.
        /// </summary>
        Dictionary<Identifier, TupleSequence> _lastIdentifierDefiningTupleSequence;

        public ObservableHashSet<Identifier> DefinedIdentifiers { get; private set; }
        public ObservableHashSet<Identifier> UsedIdentifiers { get; private set; }

        public Ixvatro.Flow.FlowFramework.Dataflow.TupleProviders.PhiTupleProvider PhiTupleProvider { get; private set; }

        /// <summary>
        /// Node-level last definition per identifier, taken from the latest defining sequence;
        /// dominated nodes subscribe to this dictionary to re-patch their own uses.
        /// </summary>
        public ObservableDictionary<Identifier, Definition> LastIdentifierDefinition { get; private set; }
        /// <summary>
        /// Union, per identifier, of the external definitions reported by every registered
        /// sequence.
        /// </summary>
        public ObservableDictionary<Identifier, ObservableHashSet<Definition>> ExternalDefinitions { get; private set; }

        public TupleDataflowGraphNode(Ixvatro.Utility.Graph.Graph<BasicBlock<TupleSequence>> graph, BasicBlock<TupleSequence> item)
            : base(graph, item)
        {
            DefinedIdentifiers = new ObservableHashSet<Identifier>();
            _definedIdentifierTupleProviderMapping = new Dictionary<Identifier, HashSet<TupleSequence>>();
            UsedIdentifiers = new ObservableHashSet<Identifier>();
            _usedIdentifierTupleProviderMapping = new Dictionary<Identifier, HashSet<TupleSequence>>();
            _definedIdentifierCollectionToTupleSequenceMapping = new Dictionary<ObservableDictionary<Identifier, Definition>, TupleSequence>();
            _usedIdentifierCollectionToTupleSequenceMapping = new Dictionary<ObservableHashSet<Identifier>, TupleSequence>();
            PhiTupleProvider = new PhiTupleProvider(this);
            _lastIdentifierDefiningTupleSequence = new Dictionary<Identifier, TupleSequence>();
            LastIdentifierDefinition = new ObservableDictionary<Identifier, Definition>();
            ExternalDefinitions = new ObservableDictionary<Identifier, ObservableHashSet<Definition>>();
            
            // add phi tuple sequence
            Item.Insert(0, PhiTupleProvider.InlineTupleSequence);

            // Registers each sequence already present; the change handler is attached only
            // afterwards, so neither the phi insertion above nor these sequences go through the
            // event a second time.
            foreach (TupleSequence tupleSequence in item)
            {
                OnAddTupleSequence(tupleSequence);
            }
            
            Item.CollectionChanged += Item_CollectionChanged;

            // DominatedBy is inherited from the graph node; changes to it re-patch uses against
            // dominator definitions.
            DominatedBy.CollectionChanged += DominatedBy_CollectionChanged;
        }

        /// <summary>
        /// Removals run before additions, so a replaced sequence is unregistered before its
        /// replacement is registered.
        /// </summary>
        void Item_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (TupleSequence removedTupleSequence in e.OldItems)
                {
                    OnRemoveTupleSequence(removedTupleSequence);
                }
            }

            if (e.NewItems != null)
            {
                foreach (TupleSequence tupleSequence in e.NewItems)
                {
                    OnAddTupleSequence(tupleSequence);
                }
            }
        }

        /// <summary>
        /// Sets the sequence's back-reference, folds its definitions and external definitions into
        /// the node, records reverse lookups and subscribes to its collections. Every identifier in
        /// the sequence's DefinedIdentifiers must also be a key of its LastIdentifierDefinition,
        /// because OnAddDefinedIdentifier reads the definition from there.
        /// </summary>
        protected void OnAddTupleSequence(TupleSequence tupleSequence)
        {
            tupleSequence.TupleDataflowGraphNode = this;

            foreach (Identifier definedIdentifier in tupleSequence.DefinedIdentifiers)
            {
                OnAddDefinedIdentifier(definedIdentifier, tupleSequence);
            }

            foreach (KeyValuePair<Identifier, ObservableHashSet<Definition>> entry in tupleSequence.ExternalDefinitions)
            {
                OnAddExternalDefinitions(entry.Key, entry.Value);
            }

            _definedIdentifierCollectionToTupleSequenceMapping[tupleSequence.LastIdentifierDefinition] = tupleSequence;
            tupleSequence.LastIdentifierDefinition.CollectionChanged += TupleSequenceLastIdentifierDefinition_CollectionChanged;
            tupleSequence.ExternalDefinitions.CollectionChanged += TupleSequenceExternalDefinitions_CollectionChanged;

            // hook up usage inside tuple sequence
            foreach (Identifier usedIdentifier in tupleSequence.UsedIdentifiers)
            {
                OnAddUsedIdentifier(usedIdentifier, tupleSequence);
            }

            // hook up usage outside tuple sequence
            tupleSequence.UsedIdentifiers.CollectionChanged += TupleSequenceUsedIdentifiers_CollectionChanged;
            _usedIdentifierCollectionToTupleSequenceMapping[tupleSequence.UsedIdentifiers] = tupleSequence;
        }

        /// <summary>
        /// Mirror of OnAddTupleSequence: withdraws definitions, drops the definition reverse lookup,
        /// withdraws external definitions and uses, then unsubscribes and drops the remaining
        /// lookup so the sequence no longer affects this node; the back-reference is cleared last.
        /// </summary>
        protected void OnRemoveTupleSequence(TupleSequence tupleSequence)
        {
            foreach (Identifier definedIdentifier in tupleSequence.DefinedIdentifiers)
            {
                OnRemoveDefinedIdentifier(definedIdentifier, tupleSequence);
            }

            _definedIdentifierCollectionToTupleSequenceMapping.Remove(tupleSequence.LastIdentifierDefinition);

            foreach (KeyValuePair<Identifier, ObservableHashSet<Definition>> entry in tupleSequence.ExternalDefinitions)
            {
                OnRemoveExternalDefinitions(entry.Key, entry.Value);
            }
    
            tupleSequence.LastIdentifierDefinition.CollectionChanged -= TupleSequenceLastIdentifierDefinition_CollectionChanged;
            tupleSequence.ExternalDefinitions.CollectionChanged -= TupleSequenceExternalDefinitions_CollectionChanged;

            foreach (Identifier usedIdentifier in tupleSequence.UsedIdentifiers)
            {
                OnRemoveUsedIdentifier(usedIdentifier, tupleSequence);
            }

            tupleSequence.UsedIdentifiers.CollectionChanged -= TupleSequenceUsedIdentifiers_CollectionChanged;
            _usedIdentifierCollectionToTupleSequenceMapping.Remove(tupleSequence.UsedIdentifiers);

            tupleSequence.TupleDataflowGraphNode = null;
        }

        /// <summary>
        /// The sender must already be in the reverse lookup, or the indexer throws. Old pairs are
        /// unregistered before new ones are registered, so an event that removes and adds a pair
        /// for one key recomputes the last definer and the forward patching.
        /// </summary>
        void TupleSequenceLastIdentifierDefinition_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ObservableDictionary<Identifier, Definition> lastIdentifierDefinition = sender as ObservableDictionary<Identifier, Definition>;
            TupleSequence tupleSequence = _definedIdentifierCollectionToTupleSequenceMapping[lastIdentifierDefinition];

            if (e.OldItems != null)
            {
                foreach (KeyValuePair<Identifier, Definition> oldDefinedIdentifier in e.OldItems)
                {
                    OnRemoveDefinedIdentifier(oldDefinedIdentifier.Key, tupleSequence);
                }
            }

            if (e.NewItems != null)
            {
                foreach (KeyValuePair<Identifier, Definition> definedIdentifier in e.NewItems)
                {
                    OnAddDefinedIdentifier(definedIdentifier.Key, tupleSequence);
                }
            }
        }

        /// <summary>
        /// Adds the sequence to the identifier's definers, makes it the node-level last definer
        /// when it sits later in Item, and offers its definition to the following sequences.
        /// Example with definers at indexes 1 and 2: if 1 registers first it becomes last, then 2
        /// replaces it because 2 &gt; 1; in the reverse order, 1 leaves 2 in place.
        /// </summary>
        protected void OnAddDefinedIdentifier(Identifier identifier, TupleSequence tupleSequence)
        {
            // The first definer seeds the last-definer entries; the comparison below then sees
            // equal indexes and changes nothing.
            if (!_definedIdentifierTupleProviderMapping.ContainsKey(identifier))
            {
                _definedIdentifierTupleProviderMapping.Add(identifier, new HashSet<TupleSequence>());
                _lastIdentifierDefiningTupleSequence.Add(identifier, tupleSequence);
                LastIdentifierDefinition.Add(identifier, tupleSequence.LastIdentifierDefinition[identifier]);
            }

            _definedIdentifierTupleProviderMapping[identifier].Add(tupleSequence);

            // A sequence not found in Item gives -1, which never beats the current last definer
            // and makes the patch scan below start at index 0.
            int tupleSequenceIndex = Item.IndexOf(tupleSequence);

            if (tupleSequenceIndex > Item.IndexOf(_lastIdentifierDefiningTupleSequence[identifier]))
            {
                _lastIdentifierDefiningTupleSequence[identifier] = tupleSequence;
                LastIdentifierDefinition[identifier] = tupleSequence.LastIdentifierDefinition[identifier];
            }

            DefinedIdentifiers.Add(identifier);

            Definition lastIdentifierDefinition = tupleSequence.LastIdentifierDefinition[identifier];

            // Offers the definition to each later sequence in order and stops at the first whose
            // PatchDefinition returns true, so sequences beyond it are not offered this
            // definition.
            for (int index = tupleSequenceIndex + 1; index < Item.Count; index++)
            {
                if (Item[index].PatchDefinition(lastIdentifierDefinition))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// If no definers remain, the identifier leaves every node-level view; otherwise the
        /// remaining definers are rescanned and the one with the highest index in Item becomes
        /// last. Example: with definers at 1, 3 and 4, removing 4 leaves 3 as last. No
        /// PatchDefinition calls are made here.
        /// </summary>
        protected void OnRemoveDefinedIdentifier(Identifier identifier, TupleSequence tupleSequence)
        {
            if (_definedIdentifierTupleProviderMapping.ContainsKey(identifier))
            {
                _definedIdentifierTupleProviderMapping[identifier].Remove(tupleSequence);

                if (_definedIdentifierTupleProviderMapping[identifier].Count == 0)
                {
                    _definedIdentifierTupleProviderMapping.Remove(identifier);
                    _lastIdentifierDefiningTupleSequence.Remove(identifier);
                    LastIdentifierDefinition.Remove(identifier);
                    DefinedIdentifiers.Remove(identifier);

                    return;
                }

                int lastIndex = -1;
                TupleSequence lastIdentifierDefiningTupleSequence = null;

                foreach (TupleSequence tupleSequenceWithDefinedIdentifier in _definedIdentifierTupleProviderMapping[identifier])
                {
                    int index = Item.IndexOf(tupleSequenceWithDefinedIdentifier);

                    if (index > lastIndex)
                    {
                        lastIdentifierDefiningTupleSequence = tupleSequenceWithDefinedIdentifier;
                        lastIndex = index;
                    }
                }

                _lastIdentifierDefiningTupleSequence[identifier] = lastIdentifierDefiningTupleSequence;
                LastIdentifierDefinition[identifier] = lastIdentifierDefiningTupleSequence.LastIdentifierDefinition[identifier];
            }
        }

        /// <summary>
        /// Same scheme for a sequence's UsedIdentifiers set; the sender must already be in the
        /// reverse lookup.
        /// </summary>
        void TupleSequenceUsedIdentifiers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ObservableHashSet<Identifier> usedIdentifiers = sender as ObservableHashSet<Identifier>;
            TupleSequence tupleSequence = _usedIdentifierCollectionToTupleSequenceMapping[usedIdentifiers];

            if (e.OldItems != null)
            {
                foreach (Identifier oldUsedIdentifier in e.OldItems)
                {
                    OnRemoveUsedIdentifier(oldUsedIdentifier, tupleSequence);
                }
            }

            if (e.NewItems != null)
            {
                foreach (Identifier usedIdentifier in e.NewItems)
                {
                    OnAddUsedIdentifier(usedIdentifier, tupleSequence);
                }
            }
        }

        /// <summary>
        /// Records the sequence as a user; the node-level UsedIdentifiers gains the identifier with
        /// its first user.
        /// </summary>
        protected void OnAddUsedIdentifier(Identifier identifier, TupleSequence tupleSequence)
        {
            if (!_usedIdentifierTupleProviderMapping.ContainsKey(identifier))
            {
                _usedIdentifierTupleProviderMapping.Add(identifier, new HashSet<TupleSequence>());
            }

            _usedIdentifierTupleProviderMapping[identifier].Add(tupleSequence);

            UsedIdentifiers.Add(identifier);
        }

        /// <summary>
        /// Drops the identifier from UsedIdentifiers once no registered sequence uses it; an
        /// identifier that was never registered is ignored.
        /// </summary>
        protected void OnRemoveUsedIdentifier(Identifier identifier, TupleSequence tupleSequence)
        {
            if (_usedIdentifierTupleProviderMapping.ContainsKey(identifier))
            {
                _usedIdentifierTupleProviderMapping[identifier].Remove(tupleSequence);

                if (_usedIdentifierTupleProviderMapping[identifier].Count == 0)
                {
                    UsedIdentifiers.Remove(identifier);
                }
            }
        }

        void DominatedBy_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (TupleDataflowGraphNode tupleDataflowGraphNode in e.OldItems)
                {
                    OnRemoveDominatedBy(tupleDataflowGraphNode);
                }
            }

            if (e.NewItems != null)
            {
                foreach (TupleDataflowGraphNode tupleDataflowGraphNode in e.NewItems)
                {
                    OnAddDominatedBy(tupleDataflowGraphNode);
                }
            }
        }

        /// <summary>
        /// Re-patches uses here of each identifier the new dominator defines, then subscribes to
        /// its LastIdentifierDefinition so later changes there also re-patch this node.
        /// </summary>
        protected void OnAddDominatedBy(TupleDataflowGraphNode tupleDataflowGraphNode)
        {
            foreach (Identifier identifier in tupleDataflowGraphNode.DefinedIdentifiers)
            {
                OnAddDominatedByDefinedIdentifier(identifier);
            }

            tupleDataflowGraphNode.LastIdentifierDefinition.CollectionChanged += DominatedByLastIdentifierDefinition_CollectionChanged;
        }

        /// <summary>
        /// Re-patches against whatever the dominator chain still supplies, then stops listening to
        /// the departing node.
        /// </summary>
        protected void OnRemoveDominatedBy(TupleDataflowGraphNode tupleDataflowGraphNode)
        {
            foreach (Identifier identifier in tupleDataflowGraphNode.DefinedIdentifiers)
            {
                OnRemoveDominatedByDefinedIdentifier(identifier);
            }

            tupleDataflowGraphNode.LastIdentifierDefinition.CollectionChanged -= DominatedByLastIdentifierDefinition_CollectionChanged;
        }

        /// <summary>
        /// Any key added to or removed from a dominator's last definitions triggers a re-patch of
        /// matching uses in this node.
        /// </summary>
        void DominatedByLastIdentifierDefinition_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (KeyValuePair<Identifier, Definition> definedIdentifier in e.OldItems)
                {
                    OnRemoveDominatedByDefinedIdentifier(definedIdentifier.Key);
                }
            }

            if (e.NewItems != null)
            {
                foreach (KeyValuePair<Identifier, Definition> definedIdentifier in e.NewItems)
                {
                    OnAddDominatedByDefinedIdentifier(definedIdentifier.Key);
                }
            }
        }

        protected void OnAddDominatedByDefinedIdentifier(Identifier identifier)
        {
            if (UsedIdentifiers.Contains(identifier))
            {
                PatchIdentifierUses(identifier);
            }
        }

        /// <summary>
        /// Removal takes the same path as addition because PatchIdentifierUses recomputes the
        /// definition from the current dominator chain instead of using the removed one.
        /// </summary>
        protected void OnRemoveDominatedByDefinedIdentifier(Identifier identifier)
        {
            if (UsedIdentifiers.Contains(identifier))
            {
                PatchIdentifierUses(identifier);
            }
        }

        /// <summary>
        /// Takes the nearest definition along the immediate-dominator chain and offers it to this
        /// node's sequences from the first onward, stopping at the first PatchDefinition that
        /// returns true. If no dominator defines the identifier, nothing is patched.
        /// </summary>
        void PatchIdentifierUses(Identifier identifier)
        {
            Definition definition = FindPreviousNodeIdentifierDefinition(identifier);
            
            if (definition != null)
            {
                foreach (TupleSequence tupleSequence in Item)
                {
                    if (tupleSequence.PatchDefinition(definition))
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Scans earlier sequences backwards and returns the last definition of the nearest one
        /// that defines the identifier, else falls back to the dominator chain. Example: a request
        /// from index 3 checks 2, 1 and 0 in that order. A sequence not found in Item gives -1, so
        /// only dominators are consulted.
        /// </summary>
        public Definition FindPreviousIdentifierDefinition(Identifier identifier, TupleSequence requestingTupleSequence)
        {
            int index = Item.IndexOf(requestingTupleSequence);

            for (int i = index - 1; i >= 0; i--)
            {
                TupleSequence tupleSequence = Item[i];
                
                if (tupleSequence.DefinedIdentifiers.Contains(identifier))
                {
                    return tupleSequence.LastIdentifierDefinition[identifier];
                }
            }

            return FindPreviousNodeIdentifierDefinition(identifier);
        }

        /// <summary>
        /// Returns the node-level last definition of the first dominator up the chain that defines
        /// the identifier. The walk ends with null at a missing dominator or one that is not a
        /// TupleDataflowGraphNode. Example: for chain C, B, A with the identifier defined only in
        /// A, C checks B, then returns A's definition.
        /// </summary>
        public Definition FindPreviousNodeIdentifierDefinition(Identifier identifier)
        {
            for (TupleDataflowGraphNode immediateDominator = ImmediatelyDominatedBy as TupleDataflowGraphNode; immediateDominator != null; immediateDominator = immediateDominator.ImmediatelyDominatedBy as TupleDataflowGraphNode)
            {
                if (immediateDominator.LastIdentifierDefinition.ContainsKey(identifier))
                {
                    return immediateDominator.LastIdentifierDefinition[identifier];
                }
            }

            return null;
        }

        /// <summary>
        /// Keeps the node-level ExternalDefinitions in step with a sequence's ExternalDefinitions
        /// dictionary, applying removals before additions.
        /// </summary>
        void TupleSequenceExternalDefinitions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (KeyValuePair<Identifier, ObservableHashSet<Definition>> removedExternalDefinition in e.OldItems)
                {
                    OnRemoveExternalDefinitions(removedExternalDefinition.Key, removedExternalDefinition.Value);
                }
            }

            if (e.NewItems != null)
            {
                foreach (KeyValuePair<Identifier, ObservableHashSet<Definition>> addedExternalDefinition in e.NewItems)
                {
                    OnAddExternalDefinitions(addedExternalDefinition.Key, addedExternalDefinition.Value);
                }
            }
        }

        /// <summary>
        /// Creates the identifier's set on first use and merges the given definitions into it.
        /// </summary>
        protected void OnAddExternalDefinitions(Identifier identifier, ObservableHashSet<Definition> definitions)
        {
            if (!ExternalDefinitions.ContainsKey(identifier))
            {
                ExternalDefinitions.Add(identifier, new ObservableHashSet<Definition>());
            }

            ExternalDefinitions[identifier].UnionWith(definitions);
        }

        /// <summary>
        /// Subtracts the given definitions that no registered sequence still reports; the key is
        /// kept even if its set becomes empty, and an unknown identifier is ignored.
        /// </summary>
        protected void OnRemoveExternalDefinitions(Identifier identifier, ObservableHashSet<Definition> definitions)
        {
            if (ExternalDefinitions.ContainsKey(identifier))
            {
                HashSet<Definition> removedDefinitions = new HashSet<Definition>(definitions);

                foreach (TupleSequence tupleSequence in _definedIdentifierCollectionToTupleSequenceMapping.Values)
                {
                    if (tupleSequence.ExternalDefinitions.ContainsKey(identifier))
                    {
                        removedDefinitions.ExceptWith(tupleSequence.ExternalDefinitions[identifier]);
                    }
                }

                ExternalDefinitions[identifier].ExceptWith(removedDefinitions);
            }
        }
    }
}
