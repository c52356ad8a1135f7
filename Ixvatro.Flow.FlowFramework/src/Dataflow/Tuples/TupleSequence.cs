/*
 * Keeps an ordered list of tuples and tracks which identifiers they define and use. It also links
 * each use to the definition that reaches it. Change events from the sequence and from each
 * tuple's left- and right-hand sides all feed the same add and remove handlers, which update the
 * identifier maps and rebind uses. A use is bound to the nearest earlier definition in the
 * sequence, or else to one found through the attached dataflow graph node.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using Ixvatro.Flow.FlowFramework.Dataflow.TupleGraphs;
using Ixvatro.Utility.Collections;

namespace Ixvatro.Flow.FlowFramework.Dataflow.Tuples
{
    /// <summary>
    ///     An ordered collection of tuples.
    /// </summary>
    public class TupleSequence : VulcanCollection<Tuple>
    {
        private TupleDataflowGraphNode _tupleDataflowGraphNode;

        /// <summary>
        /// Maps each identifier to the tuples in this sequence that define it. An entry is deleted
        /// once its tuple set becomes empty.
        /// </summary>
        private readonly Dictionary<Identifier, HashSet<Tuple>> _definedIdentifierTupleMapping;
        /// <summary>
        /// Maps each identifier to the tuples that use it. Unlike the definition map, an emptied
        /// entry stays here, and only UsedIdentifiers drops the identifier.
        /// </summary>
        private readonly Dictionary<Identifier, HashSet<Tuple>> _usedIdentifierTupleMapping;

        /// <summary>
        ///     Gets or sets the tuple dataflow graph node.
        /// </summary>
        /// <value>The tuple dataflow graph node.</value>
        public TupleDataflowGraphNode TupleDataflowGraphNode
        {
            get { return _tupleDataflowGraphNode; }
            set
            {
                if (_tupleDataflowGraphNode != value)
                {
                    _tupleDataflowGraphNode = value;
                }
            }
        }

        /// <summary>
        ///     Gets the set of identifiers defined within this tuple sequence.
        /// </summary>
        /// <value>The defined identifiers.</value>
        public ObservableHashSet<Identifier> DefinedIdentifiers { get; private set; }

        /// <summary>
        ///     Gets the set of identifiers used by this tuple sequence.
        /// </summary>
        /// <value>The used identifiers.</value>
        public ObservableHashSet<Identifier> UsedIdentifiers { get; private set; }

        /// <summary>
        ///     Gets the mapping of set of definitions (of an identifier) used by this tuple sequence, but defined elsewhere.
        /// </summary>
        /// <value>The external definition mapping.</value>
        public ObservableDictionary<Identifier, ObservableHashSet<Definition>> ExternalDefinitions { get; private set; }

        /// <summary>
        /// Holds the definition most recently added, or found by a backward search from past the
        /// last defining tuple, for each identifier. It is cleared only when the identifier's last
        /// defining tuple leaves the sequence.
        /// </summary>
        public ObservableDictionary<Identifier, Definition> LastIdentifierDefinition { get; private set; }

        public TupleSequence()
        {
            DefinedIdentifiers = new ObservableHashSet<Identifier>();
            _definedIdentifierTupleMapping = new Dictionary<Identifier, HashSet<Tuple>>();
            UsedIdentifiers = new ObservableHashSet<Identifier>();
            _usedIdentifierTupleMapping = new Dictionary<Identifier, HashSet<Tuple>>();
            ExternalDefinitions = new ObservableDictionary<Identifier, ObservableHashSet<Definition>>();
            LastIdentifierDefinition = new ObservableDictionary<Identifier, Definition>();

            // The sequence listens to its own change events, so every tuple addition or removal
            // the collection reports drives all of the bookkeeping below.
            CollectionChanged += TupleSequenceCollectionChanged;
        }


        /// <summary>
        ///     Gets the string representation of the tuple sequence.
        /// </summary>
        /// <returns>The string representation of the tuple sequence.</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();

            foreach (var tuple in this)
            {
                sb.AppendLine(tuple.ToString());
            }

            return sb.ToString();
        }


        /// <summary>
        /// Points every matching use at the given definition, scanning from the first tuple. It
        /// stops after the first tuple that itself defines the identifier, and that tuple's own
        /// uses are patched too because its right-hand side is handled first. Example: t0 uses x,
        /// t1 uses and defines x, t2 uses x; t0 and t1 are patched, t2 is not, and the result is
        /// true.
        /// </summary>
        public bool PatchDefinition(Definition definition)
        {
            bool result = false;
            Identifier identifier = definition.Identifier;

            foreach (Tuple tuple in this)
            {
                foreach (Use use in tuple.RightHandSide.Where(us => us.Identifier.Equals(identifier)))
                {
                    use.Definition = definition;
                }

                if (tuple.LeftHandSide.Any(item => item.Identifier.Equals(identifier)))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        private void TupleSequenceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (Tuple tuple in e.OldItems)
                {
                    // Every removed tuple in one change gets the starting index of the removed
                    // block.
                    OnRemoveTuple(tuple, e.OldStartingIndex);
                }
            }

            if (e.NewItems != null)
            {
                foreach (Tuple tuple in e.NewItems)
                {
                    OnAddTuple(tuple);
                }
            }
        }

        #region Tuples

        /// <summary>
        ///     Called when a tuple is added to the TupleSequence.
        /// </summary>
        /// <param name="tuple"></param>
        protected void OnAddTuple(Tuple tuple)
        {
            // Connect potential dependants
            foreach (Use u in tuple.RightHandSide)
            {
                // The tuple's own position bounds each use's backward search, so only tuples
                // before it are covered.
                OnAddTupleUse(tuple, u, IndexOf(tuple));
            }
            tuple.RightHandSide.CollectionChanged += TupleRightHandSideCollectionChanged;

            // Connect definitions
            foreach (Definition definition in tuple.LeftHandSide)
            {
                OnAddTupleDefinition(tuple, definition);
            }
            tuple.LeftHandSide.CollectionChanged += TupleLeftHandSideCollectionChanged;
        }


        /// <summary>
        ///     Called when a tuple is removed from the TupleSequence.
        /// </summary>
        /// <param name="tuple"></param>
        protected void OnRemoveTuple(Tuple tuple, int indexOfTuple)
        {
            foreach (Definition definition in tuple.LeftHandSide)
            {
                OnRemoveTupleDefinition(tuple, definition, indexOfTuple);
            }
            tuple.LeftHandSide.CollectionChanged -= TupleLeftHandSideCollectionChanged;

            foreach (Use use in tuple.RightHandSide)
            {
                OnRemoveTupleUse(tuple, use);
            }
            tuple.RightHandSide.CollectionChanged -= TupleRightHandSideCollectionChanged;
        }

        #endregion

        #region Defs

        private void TupleLeftHandSideCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (Definition definition in e.OldItems)
                {
                    // IndexOf is taken while the tuple is still in the sequence. It gives the
                    // position from which a replacement definition is searched.
                    OnRemoveTupleDefinition(definition.Tuple, definition, IndexOf(definition.Tuple));
                }
            }

            if (e.NewItems != null)
            {
                foreach (Definition definition in e.NewItems)
                {
                    OnAddTupleDefinition(definition.Tuple, definition);
                }
            }
        }

        protected void OnAddTupleDefinition(Tuple tuple, Definition definition)
        {
            // In case of iterative block we need to patch up all decencies in SCoP (i.e. block that hosts the definition) to point to the last assigmnet
            if (LastIdentifierDefinition.ContainsKey(definition.Identifier))
            {
                // Uses bound to the previous latest definition are moved to the new definition
                // only when their tuples lie outside this sequence. Uses inside the sequence keep
                // their binding. The loop runs over a copy of the reference list, so the
                // reassignments cannot disturb it.
                List<DefinitionReference> copyList = new List<DefinitionReference>(LastIdentifierDefinition[definition.Identifier].DefinitionReferences);
                foreach (var reference in copyList)
                {
                    if (!Contains(reference.Use.Tuple))
                        reference.Use.Definition = definition;
                }
            }

            // Set unconditionally, so the most recently added definition becomes the latest one
            // even if its tuple sits before an existing definition.
            LastIdentifierDefinition[definition.Identifier] = definition;

            if (!_definedIdentifierTupleMapping.ContainsKey(definition.Identifier))
            {
                _definedIdentifierTupleMapping.Add(definition.Identifier, new HashSet<Tuple>());
            }

            _definedIdentifierTupleMapping[definition.Identifier].Add(tuple);
            DefinedIdentifiers.Add(definition.Identifier);

            // Later uses in this sequence up to and including the next defining tuple now see
            // the new definition.
            for (int i = IndexOf(tuple) + 1; i > 0 && i < Count; i++)
            {
                foreach (Use use in this[i].RightHandSide.Where(us => us.Identifier.Equals(definition.Identifier)))
                {
                    use.Definition = definition;
                }

                if (this[i].LeftHandSide.Any(item => item.Identifier.Equals(definition.Identifier)))
                {
                    break;
                }
            }

            OnAddExternalDefinition(definition);
        }

        protected void OnRemoveTupleDefinition(Tuple tuple, Definition definition, int indexOfTuple)
        {
            if (_definedIdentifierTupleMapping.ContainsKey(definition.Identifier))
            {
                _definedIdentifierTupleMapping[definition.Identifier].Remove(tuple);
                // Only when no tuple still defines the identifier are its latest-definition entry,
                // its map entry, its DefinedIdentifiers entry and its external entry dropped.
                if (_definedIdentifierTupleMapping[definition.Identifier].Count == 0)
                {
                    LastIdentifierDefinition.Remove(definition.Identifier);
                    _definedIdentifierTupleMapping.Remove(definition.Identifier);
                    DefinedIdentifiers.Remove(definition.Identifier);

                    OnRemoveExternalDefinition(definition);
                }
                // Uses of the removed definition are rebound to the nearest definition before the
                // removed tuple's index, otherwise to a predecessor's definition, otherwise to
                // null. Example: with x defined at 0 and 2, removing the tuple at 2 rebinds its
                // uses to the definition at 0.
                Definition replacementDefinition = GetReplacementDefinition(definition.Identifier, indexOfTuple);
                List<DefinitionReference> copyList = new List<DefinitionReference>(definition.DefinitionReferences);
                foreach (var reference in copyList)
                {
                    reference.Use.Definition = replacementDefinition;
                }
            }
        }

        #endregion

        #region Uses

        private void TupleRightHandSideCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (Use use in e.OldItems)
                {
                    OnRemoveTupleUse(use.Tuple, use);
                }
            }

            if (e.NewItems != null)
            {
                foreach (Use use in e.NewItems)
                {
                    OnAddTupleUse(use.Tuple, use, IndexOf(use.Tuple));
                }
            }
        }

        /// <summary>
        /// Records the use in the used-identifier map and set without touching the use's
        /// definition. PhiTupleSequence relies on this to skip binding.
        /// </summary>
        virtual protected void NoUpdateOnAddTupleUse(Tuple tuple, Use use, int indexOfTuple)
        {
            if (!_usedIdentifierTupleMapping.ContainsKey(use.Identifier))
            {
                _usedIdentifierTupleMapping.Add(use.Identifier, new HashSet<Tuple>());
            }

            _usedIdentifierTupleMapping[use.Identifier].Add(tuple);
            UsedIdentifiers.Add(use.Identifier);
        }

        virtual protected void OnAddTupleUse(Tuple tuple, Use use, int indexOfTuple)
        {
            NoUpdateOnAddTupleUse(    tuple,     use,     indexOfTuple);
            // Binds the use to the nearest definition strictly before its tuple, so a tuple that
            // reads and writes the same identifier reads the earlier value. Example: for t0 x=1
            // and t1 x=x+1, the use in t1 gets t0's definition.
            use.Definition = GetReplacementDefinition(use.Identifier, indexOfTuple);
        }

        protected void NoUpdateOnRemoveTupleUse(Tuple tuple, Use use)
        {
            if (_usedIdentifierTupleMapping.ContainsKey(use.Identifier))
            {
                if (!Contains(tuple) || !tuple.RightHandSide.Any(u => !ReferenceEquals(u, use) && u.Identifier.Equals(use.Identifier)))
                {
                    _usedIdentifierTupleMapping[use.Identifier].Remove(tuple);
                }
                if (_usedIdentifierTupleMapping[use.Identifier].Count == 0)
                {
                    UsedIdentifiers.Remove(use.Identifier);
                }
            }
        }

        virtual protected void OnRemoveTupleUse(Tuple tuple, Use use)
        {
            NoUpdateOnRemoveTupleUse(     tuple,     use);
            // The use is unbound after it has been dropped from the maps.
            use.Definition = null;
        }

        #endregion

        #region External Definitions

        protected void OnAddExternalDefinition(Definition definition)
        {
            // Only definitions flagged external are collected. Removal takes the definition out of
            // its set but leaves the identifier key, possibly with an empty set.
            if (definition.IsExternal)
            {
                if (!ExternalDefinitions.ContainsKey(definition.Identifier))
                {
                    ExternalDefinitions.Add(definition.Identifier, new ObservableHashSet<Definition>());
                }

                ExternalDefinitions[definition.Identifier].Add(definition);
            }
        }

        protected void OnRemoveExternalDefinition(Definition definition)
        {
            if (ExternalDefinitions.ContainsKey(definition.Identifier))
            {
                ExternalDefinitions[definition.Identifier].Remove(definition);
            }
        }

        #endregion

        private Definition GetReplacementDefinition(Identifier identifier, int indexOfTuple)
        {
            Definition replacementDefinition = null;

            // Scans backward from the tuple just before the given index and takes the first
            // matching definition within a tuple. The match is also recorded as the latest
            // definition for the identifier when no tuple from the given index on defines it.
            for (int i = indexOfTuple - 1; i >= 0; i--)
            {
                foreach (Definition definition in this[i].LeftHandSide)
                {
                    if (definition.Identifier.Equals(identifier))
                    {
                        replacementDefinition = definition;
                        if (!this.Skip(indexOfTuple).Any(tuple => tuple.LeftHandSide.Any(item => item.Identifier.Equals(identifier))))
                        {
                            LastIdentifierDefinition[identifier] = definition;
                        }
                        break;
                    }
                }

                if (replacementDefinition != null)
                {
                    break;
                }
            }
            // With no earlier definition in this sequence, the search moves to the dataflow graph
            // node. It stays null when no node is attached.
            if (replacementDefinition == null)
            {
                replacementDefinition = FindPredecessorDefinition(identifier);
            }

            return replacementDefinition;
        }

        private Definition FindPredecessorDefinition(Identifier identifier)
        {
            return TupleDataflowGraphNode == null ? null : TupleDataflowGraphNode.FindPreviousIdentifierDefinition(identifier, this);
        }
    }
}
