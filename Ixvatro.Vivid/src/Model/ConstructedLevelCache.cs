/*
 * Keeps one level's link to an attribute cache consistent through editing, XML output, merging and
 * duplication. Only the property setter ever writes the backing field. Copying, merging,
 * duplication and the constructors all assign through that setter, so reference registration and
 * change notification happen on every path. The three Emit methods run the base emitter first and
 * then write the link as an XML attribute on the bound element. Duplicate asks the symbol table to
 * fill the source-to-copy mapping, then DuplicateInto moves state into the mapped target and
 * resolves the link against that mapping.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;

namespace Ixvatro.Vivid.Model
{
    [AstSchemaTypeBinding("","http://schemas.ixvatro.com/VividCubeModel.xsd")]
    public class ConstructedLevelCache : LevelCache
    {
        /// <summary>
        /// Backing field for the link. Only the setter below writes it, so the attribute's
        /// Reference/Unreference records follow its value.
        /// </summary>
        private AttributeCache _associatedAttributeHierarchy;

        [Browsable(true)]
        [DisplayName("Associated Attribute Hierarchy")]
        [AstXNameBinding("AssociatedAttributeHierarchy", PropertyRole.Reference, SchemaType.Node, false)]
        public AttributeCache AssociatedAttributeHierarchy
        {
            get
            {
                return _associatedAttributeHierarchy;
            }
            set
            {
                // The assignment is silently ignored when the node is read-only, unless the global
                // override flag is set.
                if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    // With change infrastructure disabled, the field is set directly: there are no
                    // Unreference/Reference calls and no change events for this assignment.
                    if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        _associatedAttributeHierarchy = value;
                        return;
                    }
                    // Assigning the same instance again does nothing, which avoids a second
                    // Reference registration and a redundant change event.
                    if (!ReferenceEquals(_associatedAttributeHierarchy, value))
                    {
                        if (_associatedAttributeHierarchy != null)
                        {
                            // Unregister this level from the outgoing attribute before the swap,
                            // so that attribute stops listing this level as a referrer.
                            _associatedAttributeHierarchy.Unreference(this, "AssociatedAttributeHierarchy");
                        }
                        var old = _associatedAttributeHierarchy;

                        _associatedAttributeHierarchy = value;
                        if (_associatedAttributeHierarchy != null)
                        {
                            _associatedAttributeHierarchy.Reference(this, "AssociatedAttributeHierarchy");
                        }

                        // The event fires after the field and the reference records are updated,
                        // so handlers see the new value. The old value is passed along for
                        // comparison.
                        VulcanOnPropertyChanged("AssociatedAttributeHierarchy", old, _associatedAttributeHierarchy);

                        var singletonTarget = PropertyChangeNotificationTarget;
                        if (singletonTarget != null)
                        {
                            singletonTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("AssociatedAttributeHierarchy"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Base state is copied first. The link is copied only when the source is also a
        /// ConstructedLevelCache; otherwise the current link stays. The same attribute instance is
        /// shared and not remapped.
        /// </summary>
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            base.CopyFrom(frameworkItem, unboundReferences);

            // ReSharper disable once UseNullPropagation
            var typedFrameworkItem = frameworkItem as ConstructedLevelCache;
            if (typedFrameworkItem != null)
            {
                AssociatedAttributeHierarchy = typedFrameworkItem.AssociatedAttributeHierarchy;
            }
        }

        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // The source's child XML objects, fetched before the base merge, are used below to
            // decide whether a null link on the source should clear this one.
            var childXObjects = unboundReferences[frameworkItem];

            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);

            var typedFrameworkItem = frameworkItem as ConstructedLevelCache;
            if (typedFrameworkItem != null)
            {
                // A null source link clears this link only when no child XML object of the source
                // is bound to AssociatedAttributeHierarchy. If such an entry exists, the current
                // link is kept.
                if(typedFrameworkItem.AssociatedAttributeHierarchy == null)
                {
                    if (!childXObjects.Any(item => item.BoundProperty.Name == "AssociatedAttributeHierarchy"))
                    {
                        AssociatedAttributeHierarchy = null;
                    }
                }
                else
                {
                    // A non-null source link always replaces the current one.
                    AssociatedAttributeHierarchy = typedFrameworkItem.AssociatedAttributeHierarchy;
                }
            }
        }

        public override void EmitXmlForAction(AstEnginePropertyAction action, BimlFileManager bimlFileManager)
        {
            base.EmitXmlForAction(action, bimlFileManager);
            // Only actions on this property rewrite its XML attribute; other actions leave it
            // untouched.
            if (action.PropertyName == "AssociatedAttributeHierarchy")
            {
                AssociatedAttributeHierarchy_EmitSingletonXml();
            }
        }

        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);

            // The index is not used because the property is a single value, not a list.
            if (propertyName == "AssociatedAttributeHierarchy")
            {
                AssociatedAttributeHierarchy_EmitSingletonXml();
            }
        }

        public override void EmitAllXml(BimlFileManager bimlFileManager)
        {
            base.EmitAllXml(bimlFileManager);

            // A full emission always rewrites the link after the base has emitted everything else.
            AssociatedAttributeHierarchy_EmitSingletonXml();
        }

        private void AssociatedAttributeHierarchy_EmitSingletonXml()
        {
            // Only element-bound nodes get the attribute. If the bound XObject is not an XElement,
            // nothing is written or removed.
            var element = BoundXObject.XObject as XElement;
            if (element != null)
            {
                // A null link removes any existing attribute, so the XML keeps no stale name.
                if (AssociatedAttributeHierarchy == null)
                {
                    var typedAttribute = element.Attribute(XName.Get("AssociatedAttributeHierarchy"));
                    if (typedAttribute != null)
                    {
                        typedAttribute.Remove();
                    }
                }
                else
                {
                    XName associatedAttributeHierarchyName = XName.Get("AssociatedAttributeHierarchy");
                    // SetAttributeValue adds or replaces the attribute with the name that
                    // XmlEmitter.GetLeastQualifiedName gives for the attribute as seen from this
                    // level.
                    element.SetAttributeValue(associatedAttributeHierarchyName, AssociatedAttributeHierarchy == null ? string.Empty : XmlEmitter.GetLeastQualifiedName(AssociatedAttributeHierarchy, this));
                }
            }
        }


        private void InitializeAstNode()
        {
        }

        #region Validation

        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
        }

        #endregion

        /// <summary>
        /// Returns a collection of all of the nodes defined by this type
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Adds only the base's nodes. The referenced attribute is not added, because this item
            // only points to it.
            var definedAstNodes = new VulcanCollection<IFrameworkItem>();

            definedAstNodes.AddRange(base.DefinedAstNodes());
                        
            return definedAstNodes;
        }
        
        public override XName GetXObjectName()
        {
            return base.GetXObjectName();
        }

        #region Scope Boundaries

        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // Returns a new list holding only this item's own ScopeBoundary.
            return new List<IScopeBoundary>(){ScopeBoundary};
        }

        #endregion

        #region Duplication

        /// <summary>
        /// Duplicate a Node
        /// </summary>
        /// <returns>IFrameworkItem</returns>
        public override IFrameworkItem Duplicate()
        {
            // With no parent given, the copy is placed under the source's current parent.
            return Duplicate(ParentItem);
        }

        /// <summary>
        /// Duplicate a Node with an duplicateMapping
        /// </summary>
        /// <param name="duplicateMapping">Mapping of items that have been duplicated</param>
        /// <returns></returns>
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return Duplicate(ParentItem, duplicateMapping);
        }

        /// <summary>
        /// Duplicate a Node with a specified parent item
        /// </summary>
        /// <param name="parentItem">Parent item for the resulting object</param>
        /// <returns></returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            // Starts a fresh mapping, so only items duplicated in this call are remapped.
            return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        /// <summary>
        /// Duplicate a Node with a mapping of currently duplicated items
        /// </summary>
        /// <param name="parentItem"></param>
        /// <param name="duplicateMapping">Mapping of all items being duplicated</param>
        /// <returns></returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Fills duplicateMapping with a copy for this item. The indexer below throws
            // KeyNotFoundException if no entry for this item was added.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);

            DuplicateInto(duplicateMapping[this], duplicateMapping);

            return duplicateMapping[this];
        }

        /// <summary>
        /// Duplicates one frameworkItem into a specified targetItem
        /// </summary>
        /// <param name="targetItem">Target item for the duplication</param>
        /// <param name="duplicateMapping">Mapping of item currently being duplicated</param>
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);

            // A null target, or one not assignable to ConstructedLevelCache, raises
            // ArgumentException.
            if ((targetItem == null) || !typeof (ConstructedLevelCache).IsAssignableFrom(targetItem.GetType()))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            var typedTarget = (ConstructedLevelCache) targetItem;

            if (AssociatedAttributeHierarchy == null)
            {
                typedTarget.AssociatedAttributeHierarchy = null;
            }
            else
            {
                // If the linked attribute is also being duplicated in this operation, the copy
                // points at that duplicate; otherwise it shares the original. Example: duplicating
                // a cube maps attribute A to A', so the new level links to A'; duplicating the
                // level alone keeps A.
                if (duplicateMapping.ContainsKey(AssociatedAttributeHierarchy))
                {
                    typedTarget.AssociatedAttributeHierarchy = (AttributeCache) duplicateMapping[AssociatedAttributeHierarchy];
                }
                else
                {
                    typedTarget.AssociatedAttributeHierarchy = AssociatedAttributeHierarchy;
                }
            }
        }

        /// <summary>
        /// Create a duplicate (incomplete) of this AST node and assign the provided parent as its parent.
        /// </summary>
        /// <param name="parentItem">The new parent for this AST node.</param>
        /// <returns>An incomplete duplicate of this AST node.</returns>
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty level under the new parent that carries only the bound property
            // name. DuplicateInto fills in the rest.
            var result = new ConstructedLevelCache(parentItem) { BoundXObject = { PropertyName = BoundXObject.PropertyName } };

            return result;
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ConstructedLevelCache" /> class.
        /// </summary>
        public ConstructedLevelCache(IFrameworkItem parentItem)
            : base(parentItem)
        {
            InitializeAstNode();
        }
        
        /// <summary>
        /// Initializes a new instance of the ConstructedLevelCache class.
        /// </summary>
        public ConstructedLevelCache(AttributeCache attribute, CubeCache cube)
            : this(cube)
        {
            // The link is set through the setter, so the attribute registers this level. The names
            // are then copied from the attribute, which must not be null because its members are
            // read here. The cube becomes the parent.
            AssociatedAttributeHierarchy = attribute;
            Name = attribute.Name;
            Caption = attribute.Caption;
            NonUniqueName = attribute.NonUniqueName;
            NameInCube = attribute.NameInCube;
        }

        /// <summary>
        /// Initializes a new instance of the ConstructedLevelCache class.
        /// </summary>
        public ConstructedLevelCache(ConstructedLevelCache source, CubeCache cube)
            : this(cube)
        {
            // The attribute is looked up in the target cube's symbol table by the source level's
            // name, not taken from the source. If the entry found is not an AttributeCache, the
            // as-cast gives null and the link stays empty.
            AssociatedAttributeHierarchy = cube.SymbolTable[typeof(AttributeCache), source.Name] as AttributeCache;
            Name = source.Name;
            Caption = source.Caption;
            NonUniqueName = source.NonUniqueName;
            NameInCube = source.NameInCube;
        }
    }
}
