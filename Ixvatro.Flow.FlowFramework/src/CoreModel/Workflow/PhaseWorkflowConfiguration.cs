/*
 * Keeps a workflow configuration node that owns an ordered list of PhaseWorkflow children and may
 * point at one of them as the default. It mirrors every change into its bound XML element.
 * Collection edits come in through NotifyCollectionPropertyChanged, which defines or undefines
 * symbols and raises notifications. EmitXmlForAction, EmitXmlForProperty and EmitAllXml rewrite
 * the DefaultPhaseWorkflowName attribute, the PhaseWorkflows wrapper element and its children.
 * MergeFrom matches the list against a source node by owning file and by name, and every Duplicate
 * overload ends in one that builds a duplicate mapping and then calls DuplicateInto. The node also
 * acts as a root item whose only root collection is PhaseWorkflows.
 */
namespace Ixvatro.Flow.FlowFramework.CoreModel.Workflow
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using System.ComponentModel;
    using System.Collections.Specialized;
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.Collections;
    using Ixvatro.Utility.Xml;
    using Ixvatro.Flow.FlowFramework.Engine;
    using Ixvatro.Flow.FlowFramework.Engine.Actions;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Flow.FlowFramework.Markup;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Flow.FlowFramework.Validation;
    
    /// <summary>
    /// Defines collection of PhaseWorkflows, which can optionally include a DefaultPhaseWorkflow attribute.
    /// </summary>
    [AstSchemaTypeBinding("", "http://schemas.ixvatro.com/FlowModel.xsd")]
    public class PhaseWorkflowConfiguration : ProjectBaseItem, IRootItem
    {
        /// <summary>
        /// Backing field for DefaultPhaseWorkflow. The setter keeps it paired with Reference and
        /// Unreference calls on the workflow it points to, except when the change infrastructure is
        /// disabled.
        /// </summary>
        private PhaseWorkflow _defaultPhaseWorkflow;
        /// <summary>
        /// Binds the property as a reference stored in the DefaultPhaseWorkflowName XML attribute,
        /// which DefaultPhaseWorkflow_EmitSingletonXml writes as the least qualified name of the
        /// target.
        /// </summary>
        [AstXNameBinding("DefaultPhaseWorkflowName", PropertyRole.Reference, SchemaType.Attribute, false)]
        [DisplayName("Default Phase Workflow")]
        [Browsable(false)]
        public PhaseWorkflow DefaultPhaseWorkflow
        {
            get
            {
                return _defaultPhaseWorkflow; 
            }
            set
            {
                // On a read-only node the assignment just returns without an exception, unless the
                // framework-wide override flag is set.
                if(!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && IsAstNodeReadOnly)
                    return;
        
                // On this path the field is swapped without Unreference or Reference calls and
                // without notifications, so neither workflow's reference list is updated.
                if(VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) // If this property is disabled, set the field directly and return
                {                            
                    _defaultPhaseWorkflow = value;
                    return;
                }
            
                // Assigning the same instance does nothing, so no duplicate Reference entry or
                // redundant event is produced.
                if(_defaultPhaseWorkflow != value) // Only trigger update events if the value is actually changing.
                {
                    // The old target is unreferenced before the field changes and the new one
                    // referenced after, so this node is registered with at most the workflow it
                    // currently points to.
                    if(_defaultPhaseWorkflow != null)
                        _defaultPhaseWorkflow.Unreference(this, "DefaultPhaseWorkflow");
                            
                    // Kept so the change notification can report both the old and the new value.
                    var oldItem = _defaultPhaseWorkflow; // Hold the current value before overwriting it.
                    _defaultPhaseWorkflow = value;
            
                    if(_defaultPhaseWorkflow != null)
                        _defaultPhaseWorkflow.Reference(this, "DefaultPhaseWorkflow");
            
                // Raised after the field and references are updated, so listeners already see the
                // new value in place.
                VulcanOnPropertyChanged("DefaultPhaseWorkflow", oldItem, _defaultPhaseWorkflow); // Notify all interested listeners that the property is changing.

                    // The editor gets a standard PropertyChangedEventArgs, separate from the
                    // internal notification raised just above.
                    if(PropertyChangeNotificationTarget != null) // Editor support
                        PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("DefaultPhaseWorkflow"));
                }
            }
        }

        /// <summary>
        /// Created once in InitializeAstNode and never reassigned here, so the get-only property
        /// always returns the same collection instance.
        /// </summary>
        private VulcanCollection<PhaseWorkflow> _phaseWorkflows;
        /// <summary>
        /// Bound as a Definition over child elements named PhaseWorkflow, so each entry defines a
        /// symbol rather than referencing one.
        /// </summary>
        [DisplayName("Phase Workflows")]
        [AstXNameBinding("PhaseWorkflow", PropertyRole.Definition, SchemaType.Child, true)]
        [Browsable(false)]
        public VulcanCollection<PhaseWorkflow> PhaseWorkflows
        {
            get
            {
                return _phaseWorkflows;
            }
        }

        /// <summary>
        /// This function is called when a property of a collection that belongs to this instance triggers a change. The function 
        /// manages incremental update related behaviors for changes related to a Collection AST node.
        /// </summary>
        /// <param name="sender">The instance containing the encapsulated property that was changed.</param>
        /// <param name="propertyName">The name of the collection property that changed.</param>
        /// <param name="e">Provides the list of added or removed collection item instances.</param>
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
         
                // Only PhaseWorkflows needs local handling. Every collection change, this one
                // included, is still passed to the base implementation afterwards.
                if (propertyName == "PhaseWorkflows")
        {
            _phaseWorkflows_CollectionChanged(sender, e);
        }
        
            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }
        
        /// <summary>
        /// This function is called when a property of the collection 'PhaseWorkflows' triggers a change event.
        /// </summary>
        /// <param name="sender">The instance containing the encapsulated property that was changed.</param>
        /// <param name="e">Provides the list of added or removed collection item instances.</param>
        private void _phaseWorkflows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        // A Replace action carries both OldItems and NewItems, so it goes through both branches:
        // the outgoing items are undefined before the incoming ones are defined.
        if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
            foreach (IReferenceableItem oldItem in e.OldItems)
                oldItem.Undefine();
        
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
                foreach (IReferenceableItem newItem in e.NewItems)
                {
                    // The property name is set on the new item's XML mapping before DefineSymbol
                    // runs, tying the item to this collection in the backing XML.
                    newItem.BoundXObject.PropertyName = "PhaseWorkflows";
                    newItem.DefineSymbol();
                }
        
        
            // Send out notice of property change to allow for Workbench updates and forwarding to proxies
            VulcanOnCollectionPropertyChanged("PhaseWorkflows", e);
            // Editor targets are told after the internal notification, the same order the
            // DefaultPhaseWorkflow setter uses.
            if (PropertyChangeNotificationTarget != null)
                PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "PhaseWorkflows", e);
        }

        /// <summary>
        /// Clone the state of <see cref="IFrameworkItem"/> identified as the source into the current instance.
        /// </summary>
        /// <param name="frameworkItem">The instance being cloned or copied from</param>
        /// <param name="unboundReferences">A list of the values that are dynamicly generated from binding in the given frameworkItem</param>
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            // The base copy runs first; the default reference and the children are then copied on
            // top of it.
            base.CopyFrom(frameworkItem, unboundReferences);

            // A source of any other type leaves this node with only the base state copied.
            var node = frameworkItem as PhaseWorkflowConfiguration;
            if(node != null)
            {
                // Assigned through the setter, so the copied default gets this node registered as
                // a referrer and raises change events.
                DefaultPhaseWorkflow = node.DefaultPhaseWorkflow;

                foreach(var item in node.PhaseWorkflows)
                {
                    // The source's own PhaseWorkflow instances are reparented to this node and
                    // added, not duplicated, so both collections then hold the same instances.
                    item.ParentItem = this;
                    PhaseWorkflows.Add(item);
                }
            }
        }

        /// <summary>
        /// Merges all properties from the given instance into the current instance
        /// </summary>
        /// <param name="frameworkItem">The item to merge from</param>
        /// <param name="unboundReferences">A list of the values that are dynamicly generated from binding in the given frameworkItem</param>
        /// <param name="mergeBoundXObjects">Flag indicating whether to merge the XObject mappings from the source into the target</param>
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // Read before the base merge. The binding errors recorded for the source decide below
            // whether a null default in the source really means "no default".
            var bindingErrors = unboundReferences[frameworkItem];

            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);

            var node = frameworkItem as PhaseWorkflowConfiguration;
            if(node != null)
            {
                // A null default in the source clears this node's default only when no binding
                // error was recorded for DefaultPhaseWorkflow. If that name failed to bind, the
                // existing default is kept rather than wiped.
                if(node.DefaultPhaseWorkflow == null)
                {
                    if(!bindingErrors.Any(item => item.BoundProperty.Name == "DefaultPhaseWorkflow"))
                        DefaultPhaseWorkflow = null;
                }
                else
                    DefaultPhaseWorkflow = node.DefaultPhaseWorkflow;

                // Children are reconciled after the default is set, limited to the source node's
                // file so items owned by other files are left alone.
                PhaseWorkflows_MergeCollectionProperty(node.BimlFile, node.PhaseWorkflows, unboundReferences, mergeBoundXObjects);
            }
        }

        /// <summary>
        /// Merge the PhaseWorkflows collections from one Biml file into another.
        /// </summary>
        /// <param name="bimlFile">The file from where the source list objects come from.</param>
        /// <param name="sourceList">The list with the authoritative state of which PhaseWorkflows to merge from or copy from.</param>
        /// <param name="unboundReferences">A list of the values that are dynamicly generated from binding in the given frameworkItem</param>
        /// <param name="mergeBoundXObjects">Flag indicating whether to merge the XObject mappings from the source into the target</param>
        private void PhaseWorkflows_MergeCollectionProperty(BimlFile bimlFile, VulcanCollection<PhaseWorkflow> sourceList, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
                                    // When asked to, XObject mappings are merged from the source
                                    // list before any positions are reconciled.
                                    if(mergeBoundXObjects)
                Flow.FlowFramework.Engine.Utility.MergeBoundXObjects(sourceList, PhaseWorkflows);
        
            // Step 1: Remove elements from the target list which are no longer in the source list
            int offset = sourceList.Count - PhaseWorkflows.Count(item => item.BimlFile == bimlFile), sourceIndex = 0;
            // offset is the source count minus the number of target items owned by bimlFile.
            // Positive means items must be inserted, negative means removed. Example: source
            // [A,B,C], target [X from another file, A, C] gives offset 1. A is found at index 1
            // after skipping X. B meets C at index 2, so a new item is inserted there and offset
            // becomes 0. C then merges at index 3.
            foreach(var sourceItem in sourceList)
            {
                // Moves sourceIndex past items owned by other files, so source items are matched
                // only against this file's slots and foreign items keep their positions.
                for(; sourceIndex < PhaseWorkflows.Count && PhaseWorkflows[sourceIndex].BimlFile != bimlFile; sourceIndex++) ;
        
                // Step 2: Add or remove elements from the target list to make the lists similar length
                if(offset != 0 && (sourceIndex >= PhaseWorkflows.Count || PhaseWorkflows[sourceIndex].Name != sourceItem.Name))
                {
                    // Items are inserted or removed only while the counts still differ and the
                    // slot does not already hold an item with the source item's name. A slot with
                    // a matching name is merged in place.
                    if(offset > 0)
                    {
                        // The empty instance is created with the source item's runtime type and is
                        // then filled by the MergeFrom below.
                        PhaseWorkflows.Insert(sourceIndex, (PhaseWorkflow)Flow.FlowFramework.Engine.Utility.CreateFrameworkItemInstance(this, bimlFile, sourceItem.GetType(), ForceDisableIncrementalChangeTracking));
                        offset--;
                    }
                    else
                        do
                        {
                            // Removes this file's items one at a time, skipping foreign items
                            // after each removal. It stops when the counts match or an item with
                            // the source item's name reaches the slot.
                            PhaseWorkflows.RemoveAt(sourceIndex);
                            offset++;
        
                            for(; sourceIndex < PhaseWorkflows.Count && PhaseWorkflows[sourceIndex].BimlFile != bimlFile; sourceIndex++) ;
                        }
                        while(offset < 0 && (sourceIndex >= PhaseWorkflows.Count || PhaseWorkflows[sourceIndex].Name != sourceItem.Name));
                }
        
                // Step 3: Merge, copy or replace the target item in the list.
                if(PhaseWorkflows[sourceIndex].GetType() == sourceItem.GetType())
                    PhaseWorkflows[sourceIndex].MergeFrom(sourceItem, unboundReferences, mergeBoundXObjects);
                else
                {
                    // Swap out the old item with a new instance
                    // The old item's references are copied before its removal, which clears them.
                    var previousItem = PhaseWorkflows[sourceIndex];
                    var previousItemReferences = new List<FrameworkItemReference>(previousItem.References);
                    PhaseWorkflows.RemoveAt(sourceIndex);
                    // When the types differ, the old item is removed and a fresh instance of the
                    // source item's exact type takes its slot before the merge.
                    PhaseWorkflows.Insert(sourceIndex, (PhaseWorkflow)Flow.FlowFramework.Engine.Utility.CreateFrameworkItemInstance(this, bimlFile, sourceItem.GetType(), ForceDisableIncrementalChangeTracking));
                    PhaseWorkflows[sourceIndex].MergeFrom(sourceItem, unboundReferences, mergeBoundXObjects);
        
                    // Because we forced this item to get reborn, we need to migrate it's references as well.
                    if(previousItem.Name == sourceItem.Name)
                    {
                        // Each reference of the old item is redirected to the new target item.
                        foreach(var reference in previousItemReferences)
                            reference.RedirectReference(PhaseWorkflows[sourceIndex]);
                    }
                }
        
                // Moves past the slot just merged, so the next source item is matched against the
                // following slot.
                sourceIndex++;
            }
        
            // If all of the source list items have been merged, remove all elements that come at the end of the target list if this file was their source.
            while(offset < 0)
            {
                // Final cleanup: while offset is still negative, this file's items after the last
                // merged slot are removed, skipping foreign ones. Example: source [A] and target
                // [A,B], both from bimlFile, give offset -1. A merges at index 0, then B at index
                // 1 is removed here.
                while(sourceIndex < PhaseWorkflows.Count && PhaseWorkflows[sourceIndex].BimlFile != bimlFile)
                    sourceIndex++;
        
                PhaseWorkflows.RemoveAt(sourceIndex);
                offset++;
            }
        }
        /// <summary>
        /// Emit the Xml that corresponds to a given AstEngineAction action if this node is the parent node of the action
        /// </summary>
        /// <param name="action">The action to emit Xml for</param>
        /// <param name="bimlFileManager">The manager of the files that this action target</param>
        public override void EmitXmlForAction(AstEnginePropertyAction action, BimlFileManager bimlFileManager)
        {
        // The base class emits its own properties first; this override then handles only the two
        // properties declared here.
        base.EmitXmlForAction(action, bimlFileManager);
        
            // Returns early, since the reference property never needs the collection logic.
            if(action.PropertyName == "DefaultPhaseWorkflow")
            {
                DefaultPhaseWorkflow_EmitSingletonXml();
                return;
            }
            // The explicit cast throws InvalidCastException if a PhaseWorkflows action is not an
            // AstEngineCollectionAction.
            if(action.PropertyName == "PhaseWorkflows")
                PhaseWorkflows_EmitCollectionXml((AstEngineCollectionAction)action, bimlFileManager);
        }
        
        /// <summary>
        /// Emit the Xml that corresponds to a changed PropertyName on this instance
        /// </summary>
        /// <param name="propertyName">The name of the property to emit Xml for</param>
        /// <param name="index">The index of the property that changed</param>
        public override void EmitXmlForProperty(string propertyName, int index)
        {
                                // Unlike EmitXmlForAction, a PhaseWorkflows change here is always
                                // emitted as a replacement of the item at index, so index must be
                                // a valid position in the collection.
                                base.EmitXmlForProperty(propertyName, index);
        
                    if(propertyName == "DefaultPhaseWorkflow")
            DefaultPhaseWorkflow_EmitSingletonXml();
        
                    if(propertyName == "PhaseWorkflows")
             PhaseWorkflows_EmitCollectionReplaceXml(index);
        }
        
        /// <summary>
        /// Emit the Xml from the in memory model into the underlying XML representation
        /// </summary>
        /// <param name="bimlFileManager">The manager of the files that this action target</param>
        public override void EmitAllXml(BimlFileManager bimlFileManager)
        {
            // Base XML comes first; the renaming, the attribute and the children follow.
            base.EmitAllXml(bimlFileManager);
        
            // Update the backing XObject with the correct xName. PhaseWorkflowConfiguration nodes are serialized with a unique element name to make them easier manage within the engine.
            var requiredXName = RootItemXsdName.StartsWith("{", StringComparison.Ordinal) ? XName.Get(RootItemXsdName) : XName.Get(RootItemXsdName, "http://schemas.ixvatro.com/FlowModel.xsd");
            // The required name is built from RootItemXsdName. A value starting with "{" is parsed
            // as an expanded namespace-qualified name; otherwise it is placed in the FlowModel
            // schema namespace, and the bound XObject is renamed to that name.
            BoundXObject.XObject = XmlEmitter.ChangeXObjectName(BoundXObject.XObject, requiredXName);
        
            // Rewrites the DefaultPhaseWorkflowName attribute from the current value before the
            // children are emitted.
            DefaultPhaseWorkflow_EmitSingletonXml();
        
            // Ensure that the collection's XObject is mapped and added before any of its children
            PhaseWorkflows_EmitCollectionAddWithWrapperXml(0, PhaseWorkflows.Count, bimlFileManager, true);
        
            // The call above passes buildFromScratch, which empties an existing wrapper so the
            // whole list is re-added from index 0. Each child then emits its own XML into the
            // element that call bound and placed.
            foreach (var item in PhaseWorkflows)
                item.EmitAllXml(bimlFileManager);
        }
        
        /// <summary>
        /// Emit the Xml for the DefaultPhaseWorkflow singleton property
        /// </summary>
        private void DefaultPhaseWorkflow_EmitSingletonXml()
        {
            // The attribute is touched only when the node is bound to an XElement; with no
            // element, or another XObject kind, nothing happens.
            var element = BoundXObject.XObject as XElement;
            
            if(element != null)
            {
                // If the value is null, remove the associated Xml attribute/element
                if(DefaultPhaseWorkflow == null)
                {
                    // A null default removes the attribute entirely instead of writing an empty
                    // value.
                    var attribute = element.Attribute(XName.Get("DefaultPhaseWorkflowName"));
                    if(attribute != null)
                        attribute.Remove();
                }
                else  // Otherwise, update the value of the associated Xml attribute/element
                {
                    XName reference = XName.Get("DefaultPhaseWorkflowName");
                    // The attribute holds the default workflow's least qualified name, computed
                    // relative to this node.
                    element.SetAttributeValue(reference, DefaultPhaseWorkflow == null ? string.Empty : XmlEmitter.GetLeastQualifiedName(DefaultPhaseWorkflow, this));
                }
            }
        }
        
        /// <summary>
        /// Emit the Xml representing the modifications made to a collection as described by an action
        /// </summary>
        /// <param name="action">The description of the changes made to the collection</param>
        /// <param name="bimlFileManager">The manager of the files that this item and its descendants target</param>
        private void PhaseWorkflows_EmitCollectionXml(AstEngineCollectionAction action, BimlFileManager bimlFileManager)
        {
            // Multiple items added to collection starting at NewStartingIndex
            if(action.ActionType == ActionType.CollectionAdd)
                PhaseWorkflows_EmitCollectionAddWithWrapperXml(action.NewStartingIndex, action.NewItems.Count, bimlFileManager, false);
        
            // Multiple items removed from collection starting at OldStartingIndex
            if(action.ActionType == ActionType.CollectionRemove)
            {
                // Each removed item's element is looked up at OldStartingIndex plus the item's
                // offset within the removed range, the last first, so no removal shifts an
                // element still to be found.
                for(var offset = action.OldItems.Count - 1; offset >= 0; offset--)
                    PhaseWorkflows_EmitCollectionRemoveXml(offset, action);
        
                // Once the last item is gone, the wrapper element and the text before it are
                // removed as well, so no empty PhaseWorkflows element stays in the file.
                if(PhaseWorkflows.Count == 0)
                    RemoveCollectionXmlElement(PhaseWorkflows);
            }
        
            // Collection cleared
            if(action.ActionType == ActionType.CollectionClear)
                PhaseWorkflows_EmitCollectionClearXml();
        
            // Items moved within collection from OldStartingIndex to NewStartingIndex
            if(action.ActionType == ActionType.CollectionMove)
                PhaseWorkflows_EmitCollectionMoveXml(action.OldStartingIndex, action.NewStartingIndex);
        
            // Item at NewStartingIndex replaced
            if(action.ActionType == ActionType.CollectionReplace)
                PhaseWorkflows_EmitCollectionReplaceXml(action.NewStartingIndex);
        }
        
        /// <summary>
        /// Emit the Xml to reflect the PhaseWorkflows collection being changed by the addition of an item at a specific index
        /// </summary>
        /// <param name="index">The index of the new element</param>
        /// <param name="bimlFileManager">The manager of the files that this item and its descendants target</param>
        private void PhaseWorkflows_EmitCollectionAddXml(int index, BimlFileManager bimlFileManager)
        {
            // NOTE: Do not delete this line. XmlEmitter.GetTargetCollectionXElement<T> actually produces more than just the target element
            //       This call is required to ensure emission of the required wrapper Xml element(s)
            var targetElement = XmlEmitter.GetTargetCollectionXElement(PhaseWorkflows, index);
      
            // Reads the item already in the collection at index, since the model change comes
            // before this emission.
            var item = PhaseWorkflows[index];
            // An item with an existing element has it renamed to PhaseWorkflow in the FlowModel
            // namespace; an item without one gets a new element named by its own GetXObjectName.
            var xConcreteName = XName.Get("PhaseWorkflow", "http://schemas.ixvatro.com/FlowModel.xsd");
            // Reparents the item so lookups through ParentItem resolve to this configuration.
            item.ParentItem = this;
        
            // Ensure that the newly added item has an XObject with the matching element name
            XObject thisXObject = null;
            if(item.BoundXObject.XObject != null)
                thisXObject = XmlEmitter.ChangeXObjectName(item.BoundXObject.XObject, xConcreteName);
            else
                thisXObject = new XElement(item.GetXObjectName());
        
            // The mapping is rebuilt so the item is bound to the renamed or new element under the
            // property name PhaseWorkflows.
            item.BoundXObject = new XObjectMapping(thisXObject, "PhaseWorkflows");
        
            // If the action contains a reference to the file where this item should be saved, defer work associated with actually appending the Xml to that file
            if(bimlFileManager != null && !bimlFileManager.EmitSingleFile && item.BimlFile == null)
            {
                // In multi-file mode an item with no file yet is handed to the file manager, which
                // takes over appending its XML, so nothing is attached to this node's element.
                bimlFileManager.AddRootNodeBimlFile(item);
                return;
            }
        
            // With no sibling element found but a bound wrapper, the new element is appended at
            // the end of the wrapper.
            if(targetElement == null && PhaseWorkflows.BoundXObject.XObject != null)
            {
                var collectionElement = (XElement)(PhaseWorkflows.BoundXObject.XObject);
                var useTabSpacing = XmlEmitter.UsesTabSpacing(collectionElement);
                // A wrapper that already has child nodes gets a single tab or four spaces before the
                // new element; an empty one gets padding computed one level deeper than the wrapper.
                var leftPadding = (collectionElement.Nodes().Count() > 0 ? (useTabSpacing ? new XText("\t") : new XText("    ")) : XmlEmitter.GetLeftPadding(collectionElement, 1, true, useTabSpacing));
                var rightPadding = XmlEmitter.GetLeftPadding(collectionElement, 0, true, useTabSpacing);
        
                // Padding is added only when both sides were computed; otherwise the element is
                // appended bare.
                if(leftPadding != null && rightPadding != null)
                    collectionElement.Add(leftPadding, thisXObject, rightPadding);
                else
                    collectionElement.Add(thisXObject);
                return;
            }
        
            if(targetElement != null)
            {
                // Index 0 goes before the returned sibling element. Any other index goes after it,
                // preceded by computed padding or else a plain newline.
                if (index == 0)
                    targetElement.AddBeforeSelf(thisXObject);
                else
                {
                    var leftPadding = XmlEmitter.GetLeftPadding(targetElement, 0, true);
                    if(leftPadding != null)
                        targetElement.AddAfterSelf(leftPadding, thisXObject);
                    else
                        targetElement.AddAfterSelf(new XText(Environment.NewLine), thisXObject);
                }
            }
        }
        
        /// <summary>
        /// Emit the Xml to reflect the PhaseWorkflows collection being changed by the addition of some number of items at a specific index
        /// </summary>
        /// <param name="startingIndex">The index the first new item is located after being added to the collection</param>
        /// <param name="count">The number of items being added into the collection</param>
        /// <param name="bimlFileManager">The manager of the files that this item and its descendants target</param>
        /// <param name="buildFromScratch">Flag to force the creation of a new parent element to wrap the collection</param>
        private void PhaseWorkflows_EmitCollectionAddWithWrapperXml(int startingIndex, int count, BimlFileManager bimlFileManager, bool buildFromScratch)
        {
            // Stays null unless a new wrapper element has to be created. When buildFromScratch is
            // set and a wrapper already exists, its contents are removed instead, so every item
            // can be re-added in order.
            XElement thisXObject = null;
        
            // This is the first time this collection's XObject has emitted Xml
            if((PhaseWorkflows.BoundXObject == null || PhaseWorkflows.BoundXObject.XObject == null) && 
               PhaseWorkflows.Count == count && count > 0)
            {
                // A wrapper is created only when the collection has no bound XObject yet and the
                // items being added make up the whole non-empty collection. Adding a subset to an
                // unbound collection creates no wrapper here.
                thisXObject = XmlEmitter.CreateCollectionXmlElement(PhaseWorkflows, "PhaseWorkflows", "http://schemas.ixvatro.com/FlowModel.xsd");
            }
            // Preexisting collection, but instead of adding the Xml element for the collection on add each, its only being done
            // on add all.
            else if(buildFromScratch && PhaseWorkflows.BoundXObject != null && PhaseWorkflows.BoundXObject.XObject != null)
                ((XElement)PhaseWorkflows.BoundXObject.XObject).RemoveAll();
        
            // Emit the parent Xml element for the collection
            if(thisXObject != null)
            {
                // The new wrapper is appended to this node's own element; the cast throws if this
                // node is bound to an XObject that is not an element.
                var parentElement = (XElement)(BoundXObject.XObject);
                var useTabSpacing = XmlEmitter.UsesTabSpacing(parentElement);
                XText leftPadding = null;
                // If the parent already has content, a tab or four spaces, matching the detected
                // indentation style, goes before the wrapper. An empty parent gets computed
                // one-level padding.
                if(parentElement.Nodes().Count() > 0) 
                    leftPadding = useTabSpacing ? new XText("\t") : new XText("    ");
                else
                    leftPadding = XmlEmitter.GetLeftPadding(parentElement, 1, true, useTabSpacing);
                var rightPadding = XmlEmitter.GetLeftPadding(parentElement, 0, true, useTabSpacing);
        
                if(leftPadding != null && rightPadding != null)
                    parentElement.Add(leftPadding, thisXObject, rightPadding);
                else
                    parentElement.Add(thisXObject);
            }
        
            // Items are emitted one at a time in ascending order. For example, startingIndex 2
            // with count 3 emits indices 2, 3 and 4.
            for(var i = 0; i < count; i++)
                PhaseWorkflows_EmitCollectionAddXml(startingIndex + i, bimlFileManager);
        }
        
        /// <summary>
        /// Emit the Xml to reflect the PhaseWorkflows collection being changed by the removal of an item at a specific index
        /// </summary>
        /// <param name="index">The index of the item removed from the collection</param>
        /// <param name="action">The action containing information on the removal</param>
        private void PhaseWorkflows_EmitCollectionRemoveXml(int index, AstEngineCollectionAction action)
        {
            var xObject = XmlEmitter.GetTargetCollectionXElement(PhaseWorkflows, action.OldStartingIndex + index, true);
        
            // If no element is found, the XML is left unchanged.
            if(xObject != null)
            {
                // Remove any lingering whitespace that would otherwise be left from the Xml deletion
                var previousNode = xObject.PreviousNode as XText;
                // Walks backwards over adjacent whitespace-only text nodes and removes them, so
                // deleting the element leaves no blank indentation behind. Any other text or
                // non-text node stops the walk.
                while(previousNode != null && previousNode.ToString().Trim().Length == 0)
                {
                    var nextPrevious = previousNode.PreviousNode as XText;
                    previousNode.Remove();
                    previousNode = nextPrevious;
                }
        
                // The element itself is removed only after the whitespace before it.
                xObject.Remove();
            }
        }
        
        /// <summary>
        /// Emit the Xml for the collection being cleared.
        /// </summary>
        private void PhaseWorkflows_EmitCollectionClearXml()
        {
            // The wrapper is removed only while it is still attached to a parent. The mapping is
            // then cleared, so a later add of the whole collection builds a fresh wrapper through
            // PhaseWorkflows_EmitCollectionAddWithWrapperXml.
            if(PhaseWorkflows.BoundXObject != null && PhaseWorkflows.BoundXObject.XObject != null && PhaseWorkflows.BoundXObject.XObject.Parent != null)
            {
                ((XElement)PhaseWorkflows.BoundXObject.XObject).Remove();
                PhaseWorkflows.BoundXObject = null;
            }
        }
        
        /// <summary>
        /// Emit the Xml for a move operation where an item is moved from one index to another within a collection.
        /// </summary>
        /// <param name="oldIndex">The index where the item currently lives (before being moved).</param>
        /// <param name="newIndex">The index where the item will live after its move is complete.</param>
        private void PhaseWorkflows_EmitCollectionMoveXml(int oldIndex, int newIndex)
        {
        }
        
        /// <summary>
        /// Emit the Xml to reflect the PhaseWorkflows collection being changed by the replacement of an item at a specific index
        /// </summary>
        /// <param name="index">The index of the item being replaced</param>
        private void PhaseWorkflows_EmitCollectionReplaceXml(int index)
        {
            // Finds the element currently bound at index; it is swapped out for the item's element
            // below.
            var xObject = XmlEmitter.GetTargetCollectionXElement(PhaseWorkflows, index, true);
        
            var item = PhaseWorkflows[index];
            var xConcreteName = XName.Get("PhaseWorkflow", "http://schemas.ixvatro.com/FlowModel.xsd");
            item.ParentItem = this;
            // The item's bound XObject is renamed to PhaseWorkflow in the FlowModel namespace and
            // rebound under PhaseWorkflows, as in the add path.
            var thisXObject = XmlEmitter.ChangeXObjectName(item.BoundXObject.XObject, xConcreteName);
            item.BoundXObject = new XObjectMapping(thisXObject, "PhaseWorkflows");
        
            // ReplaceWith puts the new element at the old one's exact position, so the surrounding
            // whitespace stays as it was.
            xObject.ReplaceWith(thisXObject);
        }
        /// <summary>
        /// Remove a collection Xml element, and all text preceding it if it were the only child of the parent
        /// </summary>
        /// <param name="collection">The collection to target for deletion</param>
        private void RemoveCollectionXmlElement(IXObjectMappingProvider collection)
        {
            // Does nothing for an unbound collection or one whose XObject is not an element.
            if(collection.BoundXObject != null)
            {
                var collectionXElement = collection.BoundXObject.XObject as XElement;
                
                if(collectionXElement != null)
                {
                    var previous = collectionXElement.PreviousNode as XText;
                    // Every text node directly before the element is removed, walking backwards
                    // until a non-text node or the start is reached. The element is then removed
                    // and the collection unbound.
                    while (previous != null)
                    {
                        var next = previous.PreviousNode as XText;
                        previous.Remove();
                        previous = next;
                    }
        
                    collectionXElement.Remove();
                    collection.BoundXObject = null;
                }
            }
        }
        private void InitializeAstNode()
        {
            // Each node gets its own symbol table, which Duplicate later uses through
            // GetSourceToDuplicateDefinitionMappings.
            SymbolTable = new SymbolTable(this);
            // Sets the collection's parent, notification target and PropertyName. The name must
            // equal the "PhaseWorkflows" string that NotifyCollectionPropertyChanged and the emit
            // methods compare against.
            _phaseWorkflows = new VulcanCollection<PhaseWorkflow>() { ParentItem = this, PropertyChangeNotificationTarget = this, PropertyName = "PhaseWorkflows" };
        }
        /// <summary>
        /// Validates a PhaseWorkflowConfiguration instance against both general FlowFramework validation constraints and instance specific validation constraints.<br/>
        /// FlowFramework will call Validate to verify that instance data is correct prior to serialization of an instance, however this method can also be called <br/>
        /// at any time to verify model state.
        /// </summary>
        public override void Validate(ValidationReporter validationReporter)
        {
            // Only the base checks run; no further rule is applied to this node's default or its
            // collection.
            base.Validate(validationReporter); // Call base.Validate() to perform basic model verification

                    }  
        /// <summary>
        /// Returns a list of all AST nodes that are defined in this AST node's DefinedAstNodes plus any *unnamed* children AST nodes.
        /// </summary>
        /// <returns>A collection of AST nodes defined in this AST node.</returns>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // A fresh collection is built on each call, so callers may change the result without
            // affecting this node.
            var result = new VulcanCollection<IFrameworkItem>();

            result.AddRange(base.DefinedAstNodes()); // Get all nodes defined in the base class

            
            // Every PhaseWorkflow is included, named or not. While the collection does not exist
            // yet, only the base nodes are returned.
            if(_phaseWorkflows != null)
                foreach(PhaseWorkflow item in _phaseWorkflows)
                    result.Add(item);

            return result;
        }
        /// <summary>
        /// Return the XElement name for this AST node.
        /// </summary>
        /// <returns>An XName for XElements representing this node.</returns>
        public override XName GetXObjectName()
        {
            // If this item is a root AST node, then the XML element name of this element is PhaseWorkflowConfiguration. Otherwise, fall back to the base implementation.
            if(ParentItem == null || BoundXObject.PropertyName == null)
                return XName.Get("PhaseWorkflowConfiguration", "http://schemas.ixvatro.com/FlowModel.xsd");

            // A node with no parent, or no property name in its mapping, is treated as a root and
            // named PhaseWorkflowConfiguration in the FlowModel namespace above; otherwise the
            // base implementation decides the name.
            return base.GetXObjectName();
        }

        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // The binding scope list holds only this node's own ScopeBoundary.
            return new List<IScopeBoundary>() { ScopeBoundary };
        }

        /// <summary>
        /// Duplicate returns a new instance of this PhaseWorkflowConfiguration with all child nodes duplicated.
        /// </summary>
        /// <returns>A new instance of this PhaseWorkflowConfiguration.</returns>
        public override IFrameworkItem Duplicate()
        {
            // Duplicates into the same parent as this node.
            return Duplicate(ParentItem);
        }

        /// <summary>
        /// Duplicate returns a new instance of this PhaseWorkflowConfiguration with all child nodes duplicated. An existing duplicate mapping is used to resolve references to duplicated nodes.
        /// </summary>
        /// <param name="duplicateMapping">A mapping that identifies forced definition reference duplications</param>
        /// <returns>A new instance of this PhaseWorkflowConfiguration.</returns>
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Keeps the current parent and reuses the caller's mapping.
            return Duplicate(ParentItem, duplicateMapping);
        }

        /// <summary>
        /// Duplicate returns a new instance of this PhaseWorkflowConfiguration with all child nodes duplicated.
        /// </summary>
        /// <param name="parentItem">The item that will contain the duplicate</param>
        /// <returns>A new instance of this PhaseWorkflowConfiguration.</returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            // Starts a fresh, empty mapping for a standalone duplication.
            return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        /// <summary>
        /// Duplicate returns a new instance of this PhaseWorkflowConfiguration with all child nodes duplicated. An existing duplicate mapping is used to resolve references to duplicated nodes.
        /// </summary>
        /// <param name="parentItem">The item that will contain the duplicate</param>
        /// <param name="duplicateMapping">A mapping that identifies forced definition reference duplications</param>
        /// <returns>A new instance of this PhaseWorkflowConfiguration.</returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Fills duplicateMapping with a duplicate for this node and its definitions under
            // parentItem. The lookups below throw KeyNotFoundException if no entry was added for
            // this node.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);

            // Duplicates are first created as mapping entries, then DuplicateInto copies state
            // into them, so references between duplicated nodes can be resolved through the
            // mapping.
            DuplicateInto(duplicateMapping[this], duplicateMapping);

            // Returns the same instance that DuplicateInto just filled.
            return duplicateMapping[this];
        }

        /// <summary>
        /// Copy the properties of the current instance into the target instance.
        /// </summary>
        /// <param name="targetItem">The instance to copy to.</param>
        /// <param name="duplicateMapping">A mapping that identifies a duplicate instance for a given instance.</param>
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so it has already run by the time a wrong
            // target is rejected.
            base.DuplicateInto(targetItem, duplicateMapping);

            // A null or differently typed target throws ArgumentException; subclasses of
            // PhaseWorkflowConfiguration are accepted.
            if(targetItem == null || ! typeof(PhaseWorkflowConfiguration).IsAssignableFrom(targetItem.GetType()))
                throw new ArgumentException("Provided target node is not of the correct type.");

            // The default is remapped to its duplicate when the mapping holds one; otherwise the
            // copy keeps pointing at the same original workflow. Example: if the default is one of
            // this node's own children, it is in the mapping, so the copy points at its own
            // duplicated child.
            var typedTargetItem = (PhaseWorkflowConfiguration)targetItem;

            // Handle singleton assignment of single element inline reference property
            if(DefaultPhaseWorkflow == null)
                typedTargetItem.DefaultPhaseWorkflow = null;
            else if(duplicateMapping.ContainsKey(DefaultPhaseWorkflow))
                typedTargetItem.DefaultPhaseWorkflow = (PhaseWorkflow)duplicateMapping[DefaultPhaseWorkflow];
            else
                typedTargetItem.DefaultPhaseWorkflow = DefaultPhaseWorkflow;

            // Handle duplication of collections
            foreach(var item in PhaseWorkflows)
            {
                // Every child must already have an entry in the mapping. The duplicate is added to
                // the target before its own state is copied in.
                var duplicate = duplicateMapping[item];
                typedTargetItem.PhaseWorkflows.Add((PhaseWorkflow)duplicate);
                item.DuplicateInto(duplicate, duplicateMapping);
            }
        }

        /// <summary>
        /// Duplicate returns a new instance of this PhaseWorkflowConfiguration that is fully functional, but without sub items to avoid repeated symbol registrations.
        /// </summary>
        /// <param name="parentItem">The item that will contain the duplicate</param>
        /// <returns>A new, husk instance of this PhaseWorkflowConfiguration.</returns>
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // The husk carries only the XML property name; no children or default are copied, so
            // their symbols are not registered again.
            var duplicate = new PhaseWorkflowConfiguration(parentItem) { BoundXObject = { PropertyName = BoundXObject.PropertyName } };
            return duplicate;
        }
    /// <summary>
    /// Names the wrapper type used when this root is viewed with tier filtering.
    /// </summary>
    public Type TierFilteredRootItemType
        {
            // If a tier filtered wrapper class is declared for this node type, provide the typeof the wrapper class.
            get { return typeof(TierFilteredPhaseWorkflowConfiguration); }
        }

        /// <summary>
        /// Only PhaseWorkflow instances are accepted; any other item is ignored without an error.
        /// </summary>
        public void AddRootNode(IFrameworkItem frameworkItem) 
        {
            var phaseWorkflow = frameworkItem as PhaseWorkflow;
        
            if(phaseWorkflow != null)
                PhaseWorkflows.Add(phaseWorkflow);
        }
        public bool RemoveRootNode(IFrameworkItem frameworkItem)
        {
            var phaseWorkflow = frameworkItem as PhaseWorkflow;
        
            // Returns false for an item that is not a PhaseWorkflow or is not in the collection.
            return phaseWorkflow != null && PhaseWorkflows.Remove(phaseWorkflow);
        }

        public bool IsRootCollection(object collection)
        {
            // Compares identity, so only this exact collection instance counts, not one with equal
            // contents.
            if(object.ReferenceEquals(collection, PhaseWorkflows))
                return true;
        
            return false;
        }

        public bool IsRootCollectionObjectType(Type type) 
        {
            bool isA = false;
        
            // Subtypes of PhaseWorkflow also count as root collection objects.
            isA |= typeof(PhaseWorkflow).IsAssignableFrom(type);
            return isA;
        }

        public bool IsRootCollectionObject(IFrameworkItem frameworkItem)
        {
            // True exactly when GetRootCollectionName finds a collection name for the item.
            return (GetRootCollectionName(frameworkItem) != null);
        }

        public string GetRootCollectionName(IFrameworkItem frameworkItem)
        {
            // Subtype instances also map to PhaseWorkflows; every other item returns null.
            if(frameworkItem is PhaseWorkflow)
                return "PhaseWorkflows";
        
            return null;
        }

        /// <summary>
        /// EmitAllXml uses this value to rename the bound element.
        /// </summary>
        public string RootItemXsdName { get { return "PhaseWorkflowConfiguration"; } }
        /// <summary>
        /// Set in InitializeAstNode and private from then on.
        /// </summary>
        public SymbolTable SymbolTable { get; private set; }

    #region IFrameworkItem Members
    
    /// <summary>
    /// Created in the constructor; nothing here adds to it.
    /// </summary>
    [Browsable(false)]
    public VulcanCollection<IFrameworkItem> Items { get; private set; }
    #endregion
    
    /// <summary>
    /// Constructor for PhaseWorkflowConfiguration. Creates an instance of this type using default values where applicable.
    /// </summary>
    public PhaseWorkflowConfiguration(IFrameworkItem parentItem) : base(parentItem)
    {
        // Items is created before InitializeAstNode runs.
        Items = new VulcanCollection<IFrameworkItem>();
        
        
        // Builds the symbol table and the PhaseWorkflows collection, so both exist once
        // construction finishes.
        InitializeAstNode();
            
}
    }
}
