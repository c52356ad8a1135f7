/*
 * Keeps a virtual dimension's list of references to hierarchies and attributes in step with the
 * XML element it is bound to. InitializeAstNode makes this object the list's notification target,
 * so list changes reach NotifyCollectionPropertyChanged. The engine then calls EmitXmlForAction,
 * which dispatches on the action type to add, remove, clear, move or replace child elements, each
 * holding the least qualified name of one referenced item. CopyFrom and MergeFrom bring entries
 * over from another instance, every Duplicate overload funnels into one that fills a
 * source-to-copy map before DuplicateInto, and the copy constructor re-resolves children by name
 * in a target cube.
 */
namespace Ixvatro.Vivid.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Ixvatro.Flow.FlowFramework.Engine;
    using Ixvatro.Flow.FlowFramework.Engine.Actions;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Flow.FlowFramework.Markup;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Flow.FlowFramework.Validation;
    using Ixvatro.Utility.Collections;
    using Ixvatro.Utility.Xml;
    using System.ComponentModel;

    [AstSchemaTypeBinding("", "http://schemas.example/VividCubeModel.xsd")]
    public partial class VirtualDimensionCache : DimensionCache
    {
        /// <summary>
        /// Stays null until the constructor calls InitializeAstNode, so every constructor must
        /// chain to the one taking only a parent item.
        /// </summary>
        private VulcanCollection<CubeItemCache> _virtualChildren = null;

        #region AST Collection Properties
        /// <summary>
        /// Binds the list to XML elements named VirtualChildren in the cube-model namespace and
        /// marks it as a required collection property.
        /// </summary>
        [AstXNameBinding("VirtualChildren", PropertyRole.AstCollectionProperty, SchemaType.Required, true)]
        [DisplayName("Virtual Children")]
        [Browsable(true)]
        public VulcanCollection<CubeItemCache> VirtualChildren
        {
            get
            {
                return _virtualChildren;
            }
        }
        #endregion

        #region AST Copy
        /// <summary>
        /// Hooks that NotifyCollectionPropertyChanged calls for its collection properties; a part
        /// of the class may implement them, and without one the calls do nothing.
        /// </summary>
        partial void _virtualChildren_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e);

        /// <summary>
        /// Routes VirtualChildren changes to their collection handler before the base class sees
        /// the notification; the string must match the PropertyName given to the list in
        /// InitializeAstNode.
        /// </summary>
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (propertyName == "VirtualChildren")
            {
                _virtualChildren_CollectionChanged(sender, e);
            }
            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        /// <summary>
        /// Runs the base copy first, then appends the source's entries by reference; existing
        /// entries are not cleared, and a source of another type only gets the base copy.
        /// </summary>
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            base.CopyFrom(frameworkItem, unboundReferences);
            var item = frameworkItem as VirtualDimensionCache;

            if (item == null) return;

            foreach (var objectToAdd in item.VirtualChildren)
            {
                 VirtualChildren.Add(objectToAdd);
            }
        }
        #endregion

        #region AST Merge
        /// <summary>
        /// Merges the base properties, then the VirtualChildren list, but only when the source is
        /// also a VirtualDimensionCache.
        /// </summary>
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var item = frameworkItem as VirtualDimensionCache;

            if (item == null) return;
            VirtualChildren_MergeCollectionProperty(item.VirtualChildren, unboundReferences, mergeBoundXObjects);
        }
        /// <summary>
        /// Makes the target list as long as the source list by inserting or removing entries at the
        /// front as it walks the source.
        /// </summary>
        private void VirtualChildren_MergeCollectionProperty(VulcanCollection<CubeItemCache> sourceList, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
			if (mergeBoundXObjects) Utility.MergeBoundXObjects(sourceList, VirtualChildren);
            // Merge collection
            int count = sourceList.Count();
            // Positive means the target is short by that many entries, negative means it has that
            // many too many.
            int listMergeCount = count - this.VirtualChildren.Count;
            int listMergeIndex = 0;
            foreach (var objectToMerge in sourceList)
            {
                // Example: source 5, target 3 gives 2; the first two passes insert source items at
                // index 0 and 1, so the target ends with 5 entries.
                if (listMergeCount > 0)
                {
                    this.VirtualChildren.Insert(listMergeIndex, objectToMerge);
                    listMergeCount--;
                }
                // Example: source 2, target 4 gives -2; the first pass removes index 0 twice,
                // bringing the count to 0 so later passes remove nothing.
                if (listMergeCount < 0)
                {
                    while (listMergeCount < 0)
                    {
                        this.VirtualChildren.RemoveAt(listMergeIndex);
                        listMergeCount++;
                    }
                }

                if (!unboundReferences.Any(item => item.BoundProperty.Name == "VirtualChildren"))
					this.VirtualChildren[listMergeIndex] = objectToMerge;
                listMergeIndex++;
            }

            // Removing items at the end of the list
            while (listMergeCount < 0) // Removing items at the end of the list
            {
                this.VirtualChildren.RemoveAt(listMergeIndex);
                listMergeCount++;
            }
        }
        #endregion

        #region AST Emit
        /// <summary>
        /// Lets the base class emit its own properties, then handles actions aimed at the
        /// VirtualChildren list.
        /// </summary>
        public override void EmitXmlForAction(AstEnginePropertyAction action, BimlFileManager bimlFileManager)
        {
            base.EmitXmlForAction(action, bimlFileManager);
            if (action.PropertyName == "VirtualChildren")
            {
                VirtualChildren_EmitCollectionXml(action as AstEngineCollectionAction, bimlFileManager);
            }
        }

        /// <summary>
        /// Rewrites the XML element of the single entry at index after that entry has been
        /// reassigned.
        /// </summary>
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            if (propertyName == "VirtualChildren")
            {
                VirtualChildren_EmitCollectionReplaceXml(index);
            }
        }

        /// <summary>
        /// Rebuilds the whole list's XML from scratch, starting at index 0 and covering every
        /// entry.
        /// </summary>
        public override void EmitAllXml(BimlFileManager bimlFileManager)
        {
            base.EmitAllXml(bimlFileManager);
            VirtualChildren_EmitCollectionAddWithWrapperXml(0, VirtualChildren.Count, bimlFileManager, true);
        }

        private void VirtualChildren_EmitCollectionXml(AstEngineCollectionAction action, BimlFileManager bimlFileManager)
        {
            if (action.ActionType == ActionType.Add)
            {
                VirtualChildren_EmitCollectionAddWithWrapperXml(action.NewStartingIndex, action.NewItems.Count, bimlFileManager, false);
            }

            if (action.ActionType == ActionType.Remove)
            {
                // Removes one element per removed entry, each located from the action's old
                // starting index, last entry first so no removal shifts the ones still to come.
                for (int i = action.OldItems.Count - 1; i >= 0; i--)
                {
                    VirtualChildren_EmitCollectionRemoveXml(i, action);
                }

                // Once the list is empty its wrapper element is dropped too, along with leftover
                // whitespace.
                if (VirtualChildren.Count == 0)
                {
                    RemoveCollectionXmlElement(VirtualChildren);
                }
            }

            if (action.ActionType == ActionType.Clear)
            {
                VirtualChildren_EmitCollectionClearXml();
            }

            if (action.ActionType == ActionType.Move)
            {
                VirtualChildren_EmitCollectionMoveXml(action.OldStartingIndex, action.NewStartingIndex);
            }

            if (action.ActionType == ActionType.Replace)
            {
                VirtualChildren_EmitCollectionReplaceXml(action.NewStartingIndex);
            }
        }

        /// <summary>
        /// Writes one entry as a VirtualChildren element whose text is the least qualified name of
        /// the referenced item, or empty when the slot is null.
        /// </summary>
        private void VirtualChildren_EmitCollectionAddXml(int index, BimlFileManager bimlFileManager)
        {
            // The element already emitted next to this position, used as the anchor for the new
            // one.
            XElement referenceElement = XmlEmitter.GetTargetCollectionXElement(VirtualChildren, index);
            XName name = XName.Get("VirtualChildren", "http://schemas.example/VividCubeModel.xsd");
            XElement newChildElement = new XElement(name);
            newChildElement.Value = VirtualChildren[index] == null ? String.Empty : XmlEmitter.GetLeastQualifiedName(VirtualChildren[index], this);

            // With no anchor but an existing wrapper, the element is appended inside the wrapper.
            if (referenceElement == null && VirtualChildren.BoundXObject.XObject != null)
            {
                XElement collection = VirtualChildren.BoundXObject.XObject as XElement;
                bool useTabSpacing = XmlEmitter.UsesTabSpacing(collection);
                // A tab or four spaces are used when the wrapper already has nodes; an empty
                // wrapper gets one level of indentation from its own position.
                XText leftPadding = collection.Nodes().Count() > 0 ? (useTabSpacing ? new XText("\t") : new XText("    ")) : XmlEmitter.GetLeftPadding(collection, 1, true, useTabSpacing);
                XText rightPadding = XmlEmitter.GetLeftPadding(collection, 0, true, useTabSpacing);
                
                // Padding is added only when both sides are available, otherwise the bare element
                // is appended.
                if (leftPadding != null && rightPadding != null)
                {
                    collection.Add(leftPadding, newChildElement, rightPadding);
                }
                else
                {
                    collection.Add(newChildElement);
                }
                
                return;
            }
            else
            {
                if (referenceElement != null)
                {
                    // The first entry goes in front of the anchor, later ones after it, indented
                    // like the anchor or after a plain newline.
                    if (index == 0)
                    {
                        referenceElement.AddBeforeSelf(newChildElement);
                    }
                    else
                    {
                        XText leftPadding = XmlEmitter.GetLeftPadding(referenceElement, 0, true);
                        if (leftPadding != null)
                        {
                            referenceElement.AddAfterSelf(leftPadding, newChildElement);
                        }
                        else
                        {

                            referenceElement.AddAfterSelf(new XText(Environment.NewLine), newChildElement);
                        }
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Adds count entries starting at startingIndex, creating the wrapper element first when
        /// needed.
        /// </summary>
        private void VirtualChildren_EmitCollectionAddWithWrapperXml(int startingIndex, int count, BimlFileManager bimlFileManager, bool buildFromScratch)
        {
            XElement collection = null;

            // A new wrapper is created only when the list is unbound, non-empty and this call
            // covers the whole list.
            if ((VirtualChildren.BoundXObject == null || VirtualChildren.BoundXObject.XObject == null) 
                && VirtualChildren.Count == count
                && count > 0)
            {
                collection = XmlEmitter.CreateCollectionXmlElement(VirtualChildren, "VirtualChildren", "http://schemas.example/VividCubeModel.xsd");
            }
            else
            {
                // When rebuilding, the existing wrapper's content is emptied so every entry is
                // written again without duplicates.
                if (buildFromScratch && VirtualChildren.BoundXObject != null && VirtualChildren.BoundXObject.XObject != null)
                {
                    (VirtualChildren.BoundXObject.XObject as System.Xml.Linq.XElement).RemoveAll();
                }
            }
            
            if (collection != null)
            {
                XElement parentElement = BoundXObject.XObject as XElement;
                bool useTabSpacing = XmlEmitter.UsesTabSpacing(parentElement);
                // Indents the wrapper inside this object's element: a tab or four spaces when the
                // element already has content, otherwise indentation derived from the element's
                // depth.
                XText collectionLeftPadding = null;
                if (parentElement.Nodes().Count() > 0)
                {
                    collectionLeftPadding = useTabSpacing ? new XText("\t") : new XText("    ");
                }
                else
                {
                    collectionLeftPadding = XmlEmitter.GetLeftPadding(parentElement, 1, true, useTabSpacing);
                }
		            XText collectionRightPadding = XmlEmitter.GetLeftPadding(parentElement, 0, true, useTabSpacing);
                
		            if (collectionLeftPadding != null && collectionRightPadding != null)
                {
                    parentElement.Add(collectionLeftPadding, collection, collectionRightPadding);
                }
                else
                {
                    parentElement.Add(collection);
                }
            }

            for (int i = 0; i < count; i++)
            {
                VirtualChildren_EmitCollectionAddXml(startingIndex + i, bimlFileManager);
            }
        }

        /// <summary>
        /// Finds the element for the removed entry and strips the whitespace-only text nodes before
        /// it so no blank lines are left behind.
        /// </summary>
        private void VirtualChildren_EmitCollectionRemoveXml(int index, AstEngineCollectionAction action)
        {
            XElement elementToRemove = XmlEmitter.GetTargetCollectionXElement(VirtualChildren, (action.OldStartingIndex + index), true);
            if (elementToRemove != null)
            {
                var previousNode = elementToRemove.PreviousNode as XText;
                // Stops at the first text node that holds visible characters or at any non-text
                // node.
                while (previousNode != null && previousNode.ToString().Trim().Length == 0)
                {
                    var toRemove = previousNode;
                    previousNode = previousNode.PreviousNode as XText;
                    toRemove.Remove();
                }

                elementToRemove.Remove();
            }
        }

        /// <summary>
        /// Drops the wrapper element and unbinds the list, so the next add builds a new wrapper.
        /// </summary>
        private void VirtualChildren_EmitCollectionClearXml()
        {
            if (VirtualChildren.BoundXObject != null && VirtualChildren.BoundXObject.XObject != null && VirtualChildren.BoundXObject.XObject.Parent != null)
            {
                (VirtualChildren.BoundXObject.XObject as System.Xml.Linq.XElement).Remove();
                VirtualChildren.BoundXObject = null;
            }
        }

        private void VirtualChildren_EmitCollectionMoveXml(int oldIndex, int newIndex)
        {
            // Moving within a list of one entry or to the same index needs no XML change.
            if (VirtualChildren.Count > 1 && oldIndex != newIndex)
            {
                XElement elementToMove = XmlEmitter.GetTargetCollectionXElement(VirtualChildren, oldIndex, true);
                elementToMove.Remove();
                // When moving to the last position there is no element at newIndex to insert
                // before, so it is placed after the element at newIndex - 1.
                if (newIndex == VirtualChildren.Count - 1)
                {
                    XElement referenceElement = XmlEmitter.GetTargetCollectionXElement(VirtualChildren, newIndex - 1, true);
                    referenceElement.AddAfterSelf(elementToMove);
                }
                else
                {
                    XElement referenceElement = XmlEmitter.GetTargetCollectionXElement(VirtualChildren, newIndex, true);
                    referenceElement.AddBeforeSelf(elementToMove);
                }
            }
        }

        /// <summary>
        /// Swaps the entry's element for a new one with the same name and the current least
        /// qualified name.
        /// </summary>
        private void VirtualChildren_EmitCollectionReplaceXml(int index)
        {
            XElement elementToReplace = XmlEmitter.GetTargetCollectionXElement(VirtualChildren, index, true);
            XName name = XName.Get("VirtualChildren", "http://schemas.example/VividCubeModel.xsd");
            XElement newElement = new XElement(name);
            newElement.Value = VirtualChildren[index] == null ? String.Empty : XmlEmitter.GetLeastQualifiedName(VirtualChildren[index], this);
            elementToReplace.ReplaceWith(newElement);
        }

        /// <summary>
        /// Removes a collection's wrapper element together with every text node directly before it,
        /// then unbinds the collection.
        /// </summary>
        private void RemoveCollectionXmlElement(IXObjectMappingProvider collection)
        {
            if (collection.BoundXObject != null)
            {
                // remove the element
                XElement collectionElement = collection.BoundXObject.XObject as XElement;
                if (collectionElement != null)
                {
                    XText str;
                    for (XText previousNode = collectionElement.PreviousNode as XText; previousNode != null; previousNode = str)
                    {
                        str = previousNode.PreviousNode as XText;
                        previousNode.Remove();
                    }
                    collectionElement.Remove();
                    collection.BoundXObject = null;
                }
            }

            // clear the leftover nodes of the parent if it has no elements
            XElement parentElement = BoundXObject.XObject as XElement;
            if (parentElement != null)
            {
                bool hasElements = parentElement.HasElements;
                if (!hasElements)
                {
                    parentElement.RemoveNodes();
                }
            }
        }
        #endregion

        /// <summary>
        /// Sets up the list so it knows its owner and reports changes back to this object under the
        /// name VirtualChildren.
        /// </summary>
        private void InitializeAstNode()
        {
            this._virtualChildren = new VulcanCollection<CubeItemCache>() { ParentItem = this, PropertyChangeNotificationTarget = this, PropertyName = "VirtualChildren" };
        }

        #region IFrameworkItem Members

        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = new VulcanCollection<IFrameworkItem>();
            list.AddRange(base.DefinedAstNodes());
            return list;
        }

        public override XName GetXObjectName()
        {
            return base.GetXObjectName();
        }

        /// <summary>
        /// Returns only this object's own scope boundary, without any boundaries from the base
        /// class.
        /// </summary>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            return new List<IScopeBoundary>() { this.ScopeBoundary };
        }
        #endregion

        #region IDuplicable Members

        /// <summary>
        /// Every Duplicate overload ends in the one taking a parent item and a mapping, using the
        /// current parent or a new empty mapping when these are not supplied.
        /// </summary>
        public override IFrameworkItem Duplicate()
        {
            return this.Duplicate(this.ParentItem);
        }

        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return this.Duplicate(this.ParentItem, duplicateMapping);
        }

        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            return this.Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Fills the mapping from each source item to its new copy; the dictionary indexers
            // below throw KeyNotFoundException if this object or any child is missing.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            this.DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }

        /// <summary>
        /// Copies the base properties, then refills the target's list with the mapped copies of
        /// each child, so the duplicate refers to the duplicated items instead of the originals.
        /// </summary>
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);

            // Any target that is null or not a VirtualDimensionCache or subtype is rejected with
            // an ArgumentException.
            if (targetItem == null || !(typeof(VirtualDimensionCache).IsAssignableFrom(targetItem.GetType())))
                throw new ArgumentException("Provided target node is not of the correct type.");

            VirtualDimensionCache duplicate = (VirtualDimensionCache)targetItem;

            foreach (CubeItemCache item in VirtualChildren)
            {
                IFrameworkItem duplicatedItem = duplicateMapping[item];
                duplicate.VirtualChildren.Add((CubeItemCache)duplicatedItem);
            }
        }

        /// <summary>
        /// Creates an empty instance under the given parent that keeps only the bound property
        /// name, for DuplicateInto to fill later.
        /// </summary>
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new VirtualDimensionCache(parentItem) { BoundXObject = { PropertyName = this.BoundXObject.PropertyName } };
        }

        #endregion

        #region Constructors
        public VirtualDimensionCache(IFrameworkItem parentItem)
            : base(parentItem)
        {
            InitializeAstNode();
        }

        /// <summary>
        /// Example: name Geo gives Caption and NonUniqueName Geo and Name [Geo], formatted with the
        /// invariant culture.
        /// </summary>
        public VirtualDimensionCache(string name, DimensionCacheType dimensionType, IFrameworkItem parentItem)
            : this(parentItem)
        {
            this.Caption = name;
            this.NonUniqueName = name;
            this.Name = string.Format(System.Globalization.CultureInfo.InvariantCulture, "[{0}]", name);
            this.DimensionType = dimensionType;
        }

        /// <summary>
        /// Copies the scalar properties from source and looks each child up by name in the cube's
        /// symbol table, so the new list points at that cube's items.
        /// </summary>
        public VirtualDimensionCache(VirtualDimensionCache source, CubeCache cube)
            : this(cube)
        {
            this.Caption = source.Caption;
            this.NonUniqueName = source.NonUniqueName;
            this.Name = source.Name;
            this.DimensionType = source.DimensionType;

            foreach(CubeItemCache child in source.VirtualChildren)
            {
                var hierarchy = child as HierarchyCache;
                
                // Children that are neither a HierarchyCache nor an AttributeCache are skipped.
                if(hierarchy != null)
                {
                    var h = (cube.SymbolTable[typeof(HierarchyCache), hierarchy.Name]) as HierarchyCache;
                    
                    VirtualChildren.Add(h);
                }
                else
                {
                    var attr = child as AttributeCache;
                    
                    if(attr != null)
                    {
                        var a = (cube.SymbolTable[typeof(AttributeCache), attr.Name]) as AttributeCache;
                        
                        VirtualChildren.Add(a);
                    }
                }
            }
        }
        #endregion

    }
}
