/*
 * Models a measure group cache for key performance indicators by passing nearly every member
 * straight to MeasureGroupCache, so copying, merging, Xml output, validation and child-node
 * reporting all behave as the base class does. This class adds its own scope boundary and its own
 * duplication path. All Duplicate overloads lead into the two-argument form. That form has
 * SymbolTable fill a source-to-duplicate mapping, then DuplicateInto copies this node's state into
 * the mapped target. DuplicateHusk creates the empty target node that duplication fills.
 */
using System;
using System.Collections.Generic;
using Ixvatro.Utility.Collections;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using System.Xml.Schema;
using System.Xml;
using System.Xml.Linq;
using Ixvatro.Vivid.Model;

namespace Ixvatro.Vivid.Model
{
    /// <summary>
    /// Binds the class to the cube model schema namespace, so Xml in that namespace can be matched
    /// to this node type.
    /// </summary>
    [AstSchemaTypeBinding("", "http://schemas.ixvatro.com/VividCubeModel.xsd")]
    public class KpiMeasureGroupCache : MeasureGroupCache
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="KpiMeasureGroupCache"/> class within a
        /// <see cref="ParentItem"/> for a node definition.
        /// </summary>
        /// <param name="parentItem">The parent item.</param>
        public KpiMeasureGroupCache(IFrameworkItem parentItem) : base(parentItem) { InitializeAstNode(); }

        /// <summary>
        /// Initializes a new instance of the <see cref="KpiMeasureGroupCache"/> class within a
        /// <see cref="CubeCache"/> for a phantom node definition.
        /// </summary>
        /// <param name="cube">The cube cache</param>
        public KpiMeasureGroupCache(CubeCache cube) : base(true, cube) { }

        #endregion

        #region Framework Methods
        #region Misc/Attribute AST Handling
        #region Copy From/Merge From Methods

        /// <summary>
        /// Copies all data from another instantiation of the <see cref="KpiMeasureGroupCache" /> class.
        /// </summary>
        /// <param name="frameworkItem">The source instantiation to copy from.</param>
        /// <param name="unboundReferences">Any references that may need to be bound.</param>
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            // The class declares no fields of its own, so the base copy carries over all of its
            // state.
            base.CopyFrom(frameworkItem, unboundReferences);
        }

        /// <summary>
        /// Merges from another class instance object, keeping both class instantiations.
        /// </summary>
        /// <param name="frameworkItem">The source class instantiation to merge from.</param>
        /// <param name="unboundReferences">Any references that may need to be bound.</param>
        /// <param name="mergeBoundXObjects">if set to <c>true</c> all bound XObjects also get merged.</param>
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // The merge keeps both instances, and all merged state lives in the base class.
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
        }

        /// <summary>
        /// Emits the Xml associated with the property modified by the provided action item.
        /// </summary>
        /// <param name="action">The property action item.</param>
        /// <param name="bimlFileManager">The Biml file manager containing the currently loaded Xml.</param>
        public override void EmitXmlForAction(AstEnginePropertyAction action, BimlFileManager bimlFileManager)
        {
            // Property actions are turned into Xml only by the base class; this type adds no
            // properties of its own.
            base.EmitXmlForAction(action, bimlFileManager);
        }

        /// <summary>
        /// Emits the Xml for the corrsponding property.
        /// </summary>
        /// <param name="propertyName">Property name.</param>
        /// <param name="index">Zero-based index value of the item being output.</param>
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // The index is passed on unchanged, so zero-based positions match what the base class
            // expects.
            base.EmitXmlForProperty(propertyName, index);
        }

        /// <summary>
        /// Emits the Xml representation of the node.
        /// </summary>
        /// <param name="bimlFileManager">The Biml file manager containing the currently loaded Xml.</param>
        public override void EmitAllXml(BimlFileManager bimlFileManager)
        {
            // Emits the whole node through the base class, using the Xml already loaded in the
            // file manager.
            base.EmitAllXml(bimlFileManager);
        }
        #endregion

        #region Init/Finish Methods

        /// <summary>
        /// Called only from the parent-item constructor; the phantom constructor that takes a cube
        /// never runs it. It sets no state.
        /// </summary>
        private void InitializeAstNode()
        {

        }
        #endregion

        #region Validation Methods

        /// <summary>
        /// Provides error, warning and even validation functionality.
        /// </summary>
        /// <param name="validationReporter">The validation reporter.</param>
        public override void Validate(ValidationReporter validationReporter)
        {
            // Errors and warnings come only from the base rules; no extra checks are added here.
            base.Validate(validationReporter);
        }
        #endregion

        #region Metadata/Intrinsic Property Access
        /// <summary>
        /// Returns properties defined by the class and it's base.
        /// </summary>
        /// <returns>
        /// A collection.
        /// </returns>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // A new collection is built, so callers get a list they can change without touching
            // the base class's result.
            VulcanCollection<IFrameworkItem> definedProperties = new VulcanCollection<IFrameworkItem>();
            // The base nodes are the only entries added, so the result lists the same child nodes
            // as MeasureGroupCache.
            definedProperties.AddRange(base.DefinedAstNodes());

            return definedProperties;
        }

        /// <summary>
        /// The declared name to be used while emitting the Xml.
        /// </summary>
        public override XName GetXObjectName()
        {
            // The emitted element name is the same as the one the base class chooses.
            return base.GetXObjectName();
        }
        #endregion

        #region Binding and Duplication
        /// <summary>
        /// Returns a collection of scope boundaries based on the object's definition.
        /// </summary>
        /// <returns>A collection of the child's scope boundaries or a boolean value specifying whether its ParentItem's scope boundaries can be returned.</returns>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // Always returns a new one-item list holding this node's own ScopeBoundary.
            return new List<IScopeBoundary>() { ScopeBoundary };
        }


        /// <summary>
        /// The public accessor method for duplicating the item.
        /// </summary>
        public override IFrameworkItem Duplicate()
        {
            // Uses the current ParentItem, so the duplicate is placed under the same parent as the
            // source.
            return Duplicate(ParentItem);
        }

        /// <summary>
        /// The public accessor method for duplicating the item.
        /// </summary>
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Keeps the caller's mapping, so items already duplicated in a larger copy resolve to
            // their existing duplicates.
            return Duplicate(ParentItem, duplicateMapping);
        }

        /// <summary>
        /// The public accessor method for duplicating the item.
        /// </summary>
        /// <param name="parentItem">The parent node of the duplicated node</param>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            // Starts with an empty mapping, so this node begins a new, separate duplication.
            return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        /// <summary>
        /// The public accessor method for duplicating the item.
        /// </summary>
        /// <param name="parentItem">The parent node of the duplicated node</param>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Fills duplicateMapping with an entry for each source definition, keyed by source
            // item and pointing to its duplicate under parentItem.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);

            // Indexing the dictionary throws KeyNotFoundException if the symbol table added no
            // entry for this node.
            DuplicateInto(duplicateMapping[this], duplicateMapping);
            // Returns the same target that DuplicateInto just filled.
            return duplicateMapping[this];
        }

        /// <summary>
        /// Duplicates into the specified item.
        /// </summary>
        /// <param name="targetItem">The target item.</param>
        /// <param name="duplicateMapping">The mapping of source items to their duplicates.</param>
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base class copies its state first, so the type check below runs only after
            // base.DuplicateInto has returned.
            base.DuplicateInto(targetItem, duplicateMapping);

            // Null is tested first so GetType is never called on null. IsAssignableFrom also
            // accepts subclasses of KpiMeasureGroupCache as targets.
            if (targetItem == null || typeof(KpiMeasureGroupCache).IsAssignableFrom(targetItem.GetType()) == false)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }
        }

        /// <summary>
        /// Creates an empty duplicate of the item under the specified parent.
        /// </summary>
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Uses the parent-item constructor, so the husk is a real node and InitializeAstNode
            // runs.
            KpiMeasureGroupCache target = new KpiMeasureGroupCache(parentItem);
            // Carrying over the bound property name means the husk takes the same property slot
            // under its new parent as the source holds under its own.
            target.BoundXObject.PropertyName = BoundXObject.PropertyName;
            return target;
        }
        #endregion
        #endregion
        #endregion
    }
}
