/*
 * Keeps a workflow's two child lists, ordered phases and the flow vectors between them, in step
 * with the symbol table, with each child's parent link and with the XML element the workflow is
 * bound to. Collection changes arrive through NotifyCollectionPropertyChanged. It defines or
 * undefines phase symbols, records each child's list name and forwards the event upward. Separate
 * emit entry points then apply the matching add, remove, clear, move or replace edit to the bound
 * markup and keep its indentation. Merging reconciles an existing list against a source list in
 * place, matching phases by name and flow vectors by their serialized markup, so surviving
 * instances keep their identity. Duplication first has the symbol table build a source-to-copy map
 * and then walks the lists filling each mapped copy, while both lists are created in the
 * constructor so every other member can assume they exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Flow.FlowFramework.CoreModel.Workflow
{
  /// <summary>
  /// Workflow element whose phases and flow vectors are child definitions; the type-level binding
  /// ties it to a schema namespace, and the property-level bindings name the child element each
  /// list maps to.
  /// </summary>
  [AstSchemaTypeBinding("", "http://schemas.ixvatro.com/FlowModel.xsd")]
  public class PhaseWorkflow : NamedCoreFrameworkItem, IScopeBoundary, IReferenceableItem, IFrameworkItem, INotifyPropertyChanged, IXObjectMappingProvider, IValidationInfo, IDataErrorInfo, INamedItem
  {
    #region Private Fields
        
    /// <summary>
    /// Ordered phases, created by InitializeAstNode with this workflow as parent and notification
    /// target and exposed without a setter, so callers change the contents but never the list
    /// instance.
    /// </summary>
    private VulcanCollection<Phase> _phases;
    
    /// <summary>
    /// Flow vectors, set up like the phase list; their items carry no name, so merging matches them
    /// by the text of their markup instead.
    /// </summary>
    private VulcanCollection<IRFlowVector> _iRFlowVectors;
        
    #endregion
    
    #region Public Properties
    
    /// <summary>
    /// Browsable(false) hides the list from property grids, and the Definition role on the Phase
    /// child element is why DefinedAstNodes reports these items.
    /// </summary>
    [DisplayName("Phases")]
    [Browsable(false)]
    [AstXNameBinding("Phase", PropertyRole.Definition, SchemaType.Child, true)]
    public VulcanCollection<Phase> Phases
    {
      get
      {
        return _phases;
      }
    }
    
    /// <summary>
    /// Bound the same way as Phases, under the IRFlowVector element name.
    /// </summary>
    [DisplayName("IR Flow Vectors")]
    [Browsable(false)]
    [AstXNameBinding("IRFlowVector", PropertyRole.Definition, SchemaType.Child, true)]
    public VulcanCollection<IRFlowVector> IRFlowVectors
    {
      get
      {
        return _iRFlowVectors;
      }
    }
    
    #endregion
    
    #region Event Handlers
    
    /// <summary>
    /// Sets up handling of change tracking for "Phases" and "IRFlowVectors"
    /// </summary>
    public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
    {
      // Dispatch is by exact property name, and an unrecognized name falls straight through to the
      // base handler; the collection handlers run first, so symbol and binding updates are done
      // before the base handler sees the change.
      if (propertyName == "Phases")
      {
        _phases_CollectionChanged(sender, e);
      }
      
      if (propertyName == "IRFlowVectors")
      {
        _iRFlowVectors_CollectionChanged(sender, e);
      }
      
      base.NotifyCollectionPropertyChanged(sender, propertyName, e);
    }
    
    /// <summary>
    /// Passes up collection change notifications to parent objects.
    /// </summary>
    private void _phases_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Removed or replaced phases give up their symbols before new ones are defined, so a name
      // freed by a Replace can be taken by its replacement in the same event. Move and Reset
      // events enter neither branch and leave symbols untouched, and the cast means every old item
      // must implement IReferenceableItem or an InvalidCastException is thrown.
      if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
      {
        foreach (var item in e.OldItems)
        {
          ((IReferenceableItem)item).Undefine();
        }
      }
    
      if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
      {
        foreach (IReferenceableItem newItem in e.NewItems)
        {
          // The list name is recorded on the item's binding before DefineSymbol, so the item
          // already reports Phases as its property when its symbol is registered.
          newItem.BoundXObject.PropertyName = "Phases";
          newItem.DefineSymbol();
        }
      }
    
      // Raise this event for data binding.
      VulcanOnCollectionPropertyChanged("Phases", e);
      // Forwarding to the notification target repeats this same dispatch one level up the tree;
      // with no target the event reaches only local data-binding listeners.
      if (PropertyChangeNotificationTarget != null)
      {
        PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Phases", e);
      }
    }
    
    /// <summary>
    /// Passes up collection change notifications to parent objects.
    /// </summary>
    private void _iRFlowVectors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Flow vectors only get their list name recorded; no symbols are defined or undefined for
      // them, and removals need no handling here.
      if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
      {
        foreach (IFrameworkItem newItem in e.NewItems)
        {
          newItem.BoundXObject.PropertyName = "IRFlowVectors";
        }
      }
    
      // Raise this event for data binding.
      VulcanOnCollectionPropertyChanged("IRFlowVectors", e);
      if (PropertyChangeNotificationTarget != null)
      {
        PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "IRFlowVectors", e);
      }
    }
    #endregion
    
    #region CopyFrom
    
    public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
    {
      base.CopyFrom(frameworkItem, unboundReferences);
      // A source that is not a PhaseWorkflow still gets the base copy but contributes no children.
      PhaseWorkflow typedItem = frameworkItem as PhaseWorkflow;
      
      if (typedItem != null)
      {
        // The source's own Phase instances are reparented and appended in source order after any
        // phases already present, and the source's list is left as it was.
        foreach (var item in typedItem.Phases)
        {
          // Re-wire parent pointer
          item.ParentItem = this;
          Phases.Add(item); 
        }
      
        foreach (var item in typedItem.IRFlowVectors)
        {
          // Re-wire parent pointer
          item.ParentItem = this;
          IRFlowVectors.Add(item); 
        }
      }
    }
    
    #endregion
    
    #region MergeFrom
    
    public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
    {
      base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
      // Unlike CopyFrom, merging reuses instances already in this workflow and creates new ones
      // only where the counts or runtime types require it.
      PhaseWorkflow typedItem = frameworkItem as PhaseWorkflow;
      
      if (typedItem != null)
      {
        Phases_MergeCollectionProperty(typedItem.Phases, unboundReferences, mergeBoundXObjects);
        IRFlowVectors_MergeCollectionProperty(typedItem.IRFlowVectors, unboundReferences, mergeBoundXObjects);
      }
    }
    
    #region Meta Language Methods
    
    /// <summary>
    /// Attempts to merge a list of items, preserving the existing instances if possible.
    /// </summary>
    private void Phases_MergeCollectionProperty(VulcanCollection<Phase> sourceList, UnboundReferences unboundReferences, bool mergeBoundXObjects)
    {
      // Bound markup is merged before the structural pass, so reused destination items line up
      // with the source's XML.
      if (mergeBoundXObjects) { Engine.Utility.MergeBoundXObjects(sourceList, Phases); }

      // Ensure that there are the correct number in destination
      var itemCount = sourceList.Count;
      BimlFile bimlFile = null;
      
      // requestedNumber is how many items the destination must gain (positive) or lose (negative),
      // and the loop spends it down toward zero. For destination [A,B,C] and source [A,C] it
      // starts at -1.
      var requestedNumber = itemCount - Phases.Count;
      int destinationIndex = 0;

      foreach (var item in sourceList)
      {
        // Validate whether we need to add or remove an item from the list
        if (requestedNumber != 0 && (destinationIndex >= Phases.Count || Phases[destinationIndex].Name != item.Name))
        {
          // Add a new item
          if (requestedNumber > 0)
          {
            // A blank instance of the source item's exact runtime type is inserted and then filled
            // by the MergeFrom below. For destination [A] and source [A,B], B finds index 1 past
            // the end, is inserted there, and requestedNumber drops to 0.
            Phases.Insert(destinationIndex, (Phase)Engine.Utility.CreateFrameworkItemInstance(this, bimlFile, item.GetType(), ForceDisableIncrementalChangeTracking));
            requestedNumber--;
          }
          // Remove items until the names line up
          else
          {
            // Continuing the [A,B,C] to [A,C] trace: at index 1 the source item is C but B sits
            // there, so B is removed, requestedNumber becomes 0 and the loop stops with C at index
            // 1.
            while (requestedNumber < 0 && (destinationIndex >= Phases.Count || Phases[destinationIndex].Name != item.Name))
            {
              Phases.RemoveAt(destinationIndex);
              requestedNumber++;
            }
          }
        }

        // Overwrite with new values, if necessary
        if (Phases[destinationIndex].GetType() == item.GetType())
        {
          Phases[destinationIndex].MergeFrom(item, unboundReferences, mergeBoundXObjects);
        }
        // Pre-merge check showed that the types are different so we need to remove the item of an old type
        // and add a new item of the new type.
        else
        {
          // The old item's references are copied before its removal, which clears them.
          var oldItem = Phases[destinationIndex];
          var oldRefs = new List<FrameworkItemReference>(oldItem.References);
          Phases.RemoveAt(destinationIndex);
          // The replacement is built from the source item's type and then merged, because an
          // instance of one subtype cannot take on another subtype's properties.
          Phases.Insert(destinationIndex, (Phase)Engine.Utility.CreateFrameworkItemInstance(this, bimlFile, item.GetType(), ForceDisableIncrementalChangeTracking));
          Phases[destinationIndex].MergeFrom(item, unboundReferences, mergeBoundXObjects);

          // If the old name and new names are identical, redirect the references of the old item
          // to the new item
          if (oldItem.Name == item.Name)
          {
            // Each reference held on the old instance is pointed at the new instance.
            foreach (var oldRef in oldRefs)
            {
              oldRef.RedirectReference(Phases[destinationIndex]);
            }
          }
        }
                  
        destinationIndex++;
      }

      // Remove any extra items at the end of the list
      for (; requestedNumber < 0; requestedNumber++)
      {
        Phases.RemoveAt(destinationIndex);
      }
    }
    
    /// <summary>
    /// Attempts to merge a list of items, preserving the existing instances if possible.
    /// </summary>
    private void IRFlowVectors_MergeCollectionProperty(VulcanCollection<IRFlowVector> sourceList, UnboundReferences unboundReferences, bool mergeBoundXObjects)
    {
      if (mergeBoundXObjects) { Engine.Utility.MergeBoundXObjects(sourceList, IRFlowVectors); }

      // Ensure that there are the correct number in destination
      var itemCount = sourceList.Count;
      BimlFile bimlFile = null;
      
      // Same algorithm as the phase merge, except that slots are compared by the full text of
      // their bound XML, so any attribute or content difference counts as a mismatch.
      var requestedNumber = itemCount - IRFlowVectors.Count;
      int destinationIndex = 0;

      foreach (var item in sourceList)
      {
        // Validate whether we need to add or remove an item from the list
        if (requestedNumber != 0 && (destinationIndex >= IRFlowVectors.Count || IRFlowVectors[destinationIndex].BoundXObject.XObject.ToString() != item.BoundXObject.XObject.ToString()))
        {
          // Add a new item
          if (requestedNumber > 0)
          {
            IRFlowVectors.Insert(destinationIndex, (IRFlowVector)Engine.Utility.CreateFrameworkItemInstance(this, bimlFile, item.GetType(), ForceDisableIncrementalChangeTracking));
            requestedNumber--;
          }
          // Remove items until the markup lines up
          else
          {
            while (requestedNumber < 0 && (destinationIndex >= IRFlowVectors.Count || IRFlowVectors[destinationIndex].BoundXObject.XObject.ToString() != item.BoundXObject.XObject.ToString()))
            {
              IRFlowVectors.RemoveAt(destinationIndex);
              requestedNumber++;
            }
          }
        }

        // Overwrite with new values, if necessary
        if (IRFlowVectors[destinationIndex].GetType() == item.GetType())
        {
          IRFlowVectors[destinationIndex].MergeFrom(item, unboundReferences, mergeBoundXObjects);
        }
        // Pre-merge check showed that the types are different so we need to remove the item of an old type
        // and add a new item of the new type.
        else
        {
          IRFlowVectors.RemoveAt(destinationIndex);
          // Unlike the phase path, no references are redirected after a type change here.
          IRFlowVectors.Insert(destinationIndex, (IRFlowVector)Engine.Utility.CreateFrameworkItemInstance(this, bimlFile, item.GetType(), ForceDisableIncrementalChangeTracking));
          IRFlowVectors[destinationIndex].MergeFrom(item, unboundReferences, mergeBoundXObjects);
        }
                  
        destinationIndex++;
      }

      // Remove any extra items at the end of the list
      for (; requestedNumber < 0; requestedNumber++)
      {
        IRFlowVectors.RemoveAt(destinationIndex);
      }
    }
    #endregion
    #endregion
    
    #region Emit Xml
    
    /// <summary>
    /// Base changes are written first; the action is then cast to a collection action, so any
    /// action naming either list must be one or the cast throws.
    /// </summary>
    public override void EmitXmlForAction(AstEnginePropertyAction action, BimlFileManager bimlFileManager)
    {
      base.EmitXmlForAction(action, bimlFileManager);
      
      if (action.PropertyName == "Phases")
      {
        Phases_EmitCollectionXml((AstEngineCollectionAction)action, bimlFileManager);
      }
      
      if (action.PropertyName == "IRFlowVectors")
      {
        IRFlowVectors_EmitCollectionXml((AstEngineCollectionAction)action, bimlFileManager);
      }
    }
    
    /// <summary>
    /// For a collection, emitting a property at an index rewrites just that one element, through
    /// the same routine a Replace action uses.
    /// </summary>
    public override void EmitXmlForProperty(string propertyName, int index)
    {
      base.EmitXmlForProperty(propertyName, index);
      
      if (propertyName == "Phases")
      {
        Phases_EmitCollectionReplaceXml(index);
      }
      
      if (propertyName == "IRFlowVectors")
      {
        IRFlowVectors_EmitCollectionReplaceXml(index);
      }
    }
    
    /// <summary>
    /// Rebuilds all markup top-down: each list's wrapper is cleared or created and one element per
    /// item is added and bound before the items emit their own content into those elements.
    /// </summary>
    public override void EmitAllXml(BimlFileManager bimlFileManager)
    {
      base.EmitAllXml(bimlFileManager);

      // buildFromScratch empties an already bound wrapper so old child elements are not kept
      // alongside the new ones; an empty list creates no wrapper because count is 0.
      Phases_EmitCollectionAddWithWrapperXml(0, Phases.Count, bimlFileManager, true);
      foreach (var item in Phases)
      {
        item.EmitAllXml(bimlFileManager);
      }
      
      IRFlowVectors_EmitCollectionAddWithWrapperXml(0, IRFlowVectors.Count, bimlFileManager, true);
      foreach (var item in IRFlowVectors)
      {
        item.EmitAllXml(bimlFileManager);
      }
    }

    #region Meta Language Methods
    
    #region Emit Phases
    private void Phases_EmitCollectionXml(AstEngineCollectionAction action, BimlFileManager bimlFileManager)
    {
      // Each action carries a single type, so exactly one of these branches runs for it.
      if (action.ActionType == ActionType.CollectionAdd)
      {
        Phases_EmitCollectionAddWithWrapperXml(action.NewStartingIndex, action.NewItems.Count, bimlFileManager, false);
      }
      
      if (action.ActionType == ActionType.CollectionRemove)
      {
        // Each removed item's element is located from the action's old starting index plus its
        // offset in the batch, the last first, so no removal shifts an element still to be found.
        // Once the list is empty the wrapper element goes too, so no empty wrapper is left in the
        // markup.
        for (int i = action.OldItems.Count - 1; i >= 0; i--)
        {
          Phases_EmitCollectionRemoveXml(i, action);
        }
        
        if (Phases.Count == 0)
        {
          RemoveCollectionXmlElement(Phases);
        }
      }
      
      if (action.ActionType == ActionType.CollectionClear)
      {
        Phases_EmitCollectionClearXml();
      }
      
      if (action.ActionType == ActionType.CollectionMove)
      {
        Phases_EmitCollectionMoveXml(action.OldStartingIndex, action.NewStartingIndex);
      }
      
      if (action.ActionType == ActionType.CollectionReplace)
      {
        Phases_EmitCollectionReplaceXml(action.NewStartingIndex);
      }
    }
    
    private void Phases_EmitCollectionAddXml(int index, BimlFileManager bimlFileManager)
    {
      // Looks up the existing element the new one is placed against; when none is found, the new
      // element is appended inside the wrapper instead.
      XElement parentElement = XmlEmitter.GetTargetCollectionXElement(Phases, index);
      var newItem = Phases[index];
      var xConcreteName = XName.Get("Phase", "http://schemas.ixvatro.com/FlowModel.xsd");
      newItem.ParentItem = this;

      XObject newItemXObject = null;
      
      // An item that already has markup keeps its content and is only renamed to the namespaced
      // Phase element; an item without markup gets an empty element named by its own
      // GetXObjectName.
      if (newItem.BoundXObject.XObject != null)
      {
        newItemXObject = XmlEmitter.ChangeXObjectName(newItem.BoundXObject.XObject, xConcreteName);
      }
      else
      {
        newItemXObject = new XElement(newItem.GetXObjectName());
      }

      // The fresh mapping tags the item as a Phases child before its element is attached.
      newItem.BoundXObject = new XObjectMapping(newItemXObject, "Phases");

      // With no neighbour element but a bound wrapper, the element is appended inside the wrapper;
      // if neither exists, the element is created and bound but attached nowhere here.
      if (parentElement == null && Phases.BoundXObject.XObject != null)
      {
        XElement collectionXElementParent = (XElement)Phases.BoundXObject.XObject;
        var usesTabs = XmlEmitter.UsesTabSpacing(collectionXElementParent);
        
        // An earlier add here ends the wrapper with the outer padding text, so a single extra tab
        // or four spaces become the inner indent; an empty wrapper gets both paddings computed
        // from its depth and tab style.
        XText leftInnerPadding = collectionXElementParent.Nodes().Count() > 0 ? (usesTabs ? new XText("\t") : new XText("    ")) : XmlEmitter.GetLeftPadding(collectionXElementParent, 1, true, usesTabs);
        XText leftOuterPadding = XmlEmitter.GetLeftPadding(collectionXElementParent, 0, true, usesTabs);
        
        // If either padding cannot be worked out, the element is added with no surrounding
        // whitespace.
        if (leftInnerPadding != null && leftOuterPadding != null)
        {
          collectionXElementParent.Add(new object[] { leftInnerPadding, newItemXObject, leftOuterPadding });
        }
        else
        {
          collectionXElementParent.Add(newItemXObject);
        }
      }
      else if (parentElement != null)
      {
        // At index 0 the element goes right before its neighbour with no added whitespace; later
        // indexes go after it, preceded by the neighbour's own indentation or, if that is
        // unavailable, a newline.
        if (index == 0)
        {
          parentElement.AddBeforeSelf(newItemXObject);
        }
        else
        {
          XText padding = XmlEmitter.GetLeftPadding(parentElement, 0, true);
          if (padding != null)
          {
            parentElement.AddAfterSelf(padding, newItemXObject);
          }
          else
          {
            parentElement.AddAfterSelf(Environment.NewLine, newItemXObject);
          }
        }
      }
    }
    
    /// <summary>
    /// Makes sure a wrapper element exists where needed, then adds elements for count items from
    /// startingIndex.
    /// </summary>
    private void Phases_EmitCollectionAddWithWrapperXml(int startingIndex, int count, BimlFileManager bimlFileManager, bool buildFromScratch)
    {
      XElement collectionXElementParent = null;
      
      // A bound wrapper is reused and emptied only on a full rebuild.
      if (Phases.BoundXObject != null && Phases.BoundXObject.XObject != null)
      {
        if (buildFromScratch)
        {
          ((XElement)Phases.BoundXObject.XObject).RemoveAll();
        }
      }
      else if (Phases.Count == count && count > 0)
      {
        // The wrapper is created only when the added items make up the whole list: adding 2 phases
        // to an unbound empty list gives Count 2 == count 2, while adding 1 to an unbound list of
        // 3 creates nothing and relies on neighbour elements.
        collectionXElementParent = XmlEmitter.CreateCollectionXmlElement(Phases, "Phases", "http://schemas.ixvatro.com/FlowModel.xsd");
      }
      
      if (collectionXElementParent != null)
      {
        // The wrapper goes inside this workflow's own element, so the workflow must already be
        // bound to an XElement.
        XElement parentElement = (XElement)BoundXObject.XObject;
        var usesTabs = XmlEmitter.UsesTabSpacing(parentElement);

        XText leftInnerPadding = null;
        if (parentElement.Nodes().Count() > 0)
        {
          // When the workflow element already has content, the inner indent is a tab or four
          // spaces to match the indentation style found in it.
          leftInnerPadding = usesTabs ? new XText("\t") : new XText("    ");
        }
        else
        {
          leftInnerPadding = XmlEmitter.GetLeftPadding(parentElement, 1, true, usesTabs);
        }
        XText leftOuterPadding = XmlEmitter.GetLeftPadding(parentElement, 0, true, usesTabs);

        if (leftInnerPadding != null && leftOuterPadding != null)
        {
          parentElement.Add(new object[] { leftInnerPadding, collectionXElementParent, leftOuterPadding });
        }
        else
        {
          parentElement.Add(collectionXElementParent);
        }
      }
        
      for (int i = 0; i < count; i++)
      {
        Phases_EmitCollectionAddXml(startingIndex + i, bimlFileManager);
      }
    }
    
    private void Phases_EmitCollectionRemoveXml(int index, AstEngineCollectionAction action)
    {
      // A null result means nothing was found for that position, and the markup is left unchanged.
      XElement removedItem = XmlEmitter.GetTargetCollectionXElement(Phases, action.OldStartingIndex + index, true);
      
      if (removedItem != null)
      {
        // The whitespace text node just before the element is removed along with it, so its
        // indentation does not linger; text that is not blank stops the loop.
        XText emittedWhitespaceElement = removedItem.PreviousNode as XText;
    
        while (emittedWhitespaceElement != null && emittedWhitespaceElement.ToString().Trim().Length == 0)
        {
          XText previousWhitespaceElement = emittedWhitespaceElement.PreviousNode as XText;
          emittedWhitespaceElement.Remove();
          emittedWhitespaceElement = previousWhitespaceElement;
        }
    
        removedItem.Remove();
      }
    }
    
    private void Phases_EmitCollectionClearXml()
    {
      // Clearing drops the whole wrapper element and the list's binding, so the next add finds no
      // wrapper and creates one again through the add-with-wrapper path.
      if (Phases.BoundXObject != null && Phases.BoundXObject.XObject != null && Phases.BoundXObject.XObject.Parent != null)
      {
        ((XElement)Phases.BoundXObject.XObject).Remove();
        Phases.BoundXObject = null;
      }
    }
    
    private void Phases_EmitCollectionMoveXml(int oldIndex, int newIndex)
    {
      // A single-item list or an unchanged index needs no markup change.
      if (Phases.Count > 1 && oldIndex != newIndex)
      {
        XElement moveItem;
        XElement previousItem;
        
        moveItem = XmlEmitter.GetTargetCollectionXElement(Phases, oldIndex, true);
        moveItem.Remove();
        
        // The detached element goes after the element at newIndex - 1 when the target is the last
        // slot, since nothing follows it; otherwise it goes before the element at newIndex.
        if (newIndex == Phases.Count - 1)
        {
          previousItem = XmlEmitter.GetTargetCollectionXElement(Phases, newIndex - 1, true);
          previousItem.AddAfterSelf(moveItem);
        }
        else
        {
          XElement nextItem;
          nextItem = XmlEmitter.GetTargetCollectionXElement(Phases, newIndex, true);
          nextItem.AddBeforeSelf(moveItem);
        }
      }
    }
    
    private void Phases_EmitCollectionReplaceXml(int index)
    {
      XElement replaceItem;
      // Replace swaps the old element for the new item's renamed markup at the same position and
      // leaves the surrounding whitespace alone. The new item's bound XObject is renamed rather
      // than created, so the item needs to carry markup already.
      replaceItem = XmlEmitter.GetTargetCollectionXElement(Phases, index, true);
      
      var newItem = Phases[index];
      var xConcreteName = XName.Get("Phase", "http://schemas.ixvatro.com/FlowModel.xsd");
      newItem.ParentItem = this;
      
      XObject newItemXObject = XmlEmitter.ChangeXObjectName(newItem.BoundXObject.XObject, xConcreteName);
      newItem.BoundXObject = new XObjectMapping(newItemXObject, "Phases");
      
      replaceItem.ReplaceWith(newItemXObject);
    }
    #endregion
    
    #region Emit IRFlowVectors
    /// <summary>
    /// Mirrors the phase routines with the IRFlowVector element name and the IRFlowVectors list
    /// name; a change to one set usually needs the same change in the other.
    /// </summary>
    private void IRFlowVectors_EmitCollectionXml(AstEngineCollectionAction action, BimlFileManager bimlFileManager)
    {
      if (action.ActionType == ActionType.CollectionAdd)
      {
        IRFlowVectors_EmitCollectionAddWithWrapperXml(action.NewStartingIndex, action.NewItems.Count, bimlFileManager, false);
      }
      
      if (action.ActionType == ActionType.CollectionRemove)
      {
        for (int i = action.OldItems.Count - 1; i >= 0; i--)
        {
          IRFlowVectors_EmitCollectionRemoveXml(i, action);
        }
        
        if (IRFlowVectors.Count == 0)
        {
          // As with phases, the last removal also takes the wrapper element away.
          RemoveCollectionXmlElement(IRFlowVectors);
        }
      }
      
      if (action.ActionType == ActionType.CollectionClear)
      {
        IRFlowVectors_EmitCollectionClearXml();
      }
      
      if (action.ActionType == ActionType.CollectionMove)
      {
        IRFlowVectors_EmitCollectionMoveXml(action.OldStartingIndex, action.NewStartingIndex);
      }
      
      if (action.ActionType == ActionType.CollectionReplace)
      {
        IRFlowVectors_EmitCollectionReplaceXml(action.NewStartingIndex);
      }
    }
    
    private void IRFlowVectors_EmitCollectionAddXml(int index, BimlFileManager bimlFileManager)
    {
      XElement parentElement = XmlEmitter.GetTargetCollectionXElement(IRFlowVectors, index);
      var newItem = IRFlowVectors[index];
      var xConcreteName = XName.Get("IRFlowVector", "http://schemas.ixvatro.com/FlowModel.xsd");
      newItem.ParentItem = this;

      XObject newItemXObject = null;
      
      if (newItem.BoundXObject.XObject != null)
      {
        newItemXObject = XmlEmitter.ChangeXObjectName(newItem.BoundXObject.XObject, xConcreteName);
      }
      else
      {
        newItemXObject = new XElement(newItem.GetXObjectName());
      }

      // Binding the element under IRFlowVectors is what lets later moves, removals and
      // replacements find it in this list.
      newItem.BoundXObject = new XObjectMapping(newItemXObject, "IRFlowVectors");

      if (parentElement == null && IRFlowVectors.BoundXObject.XObject != null)
      {
        XElement collectionXElementParent = (XElement)IRFlowVectors.BoundXObject.XObject;
        var usesTabs = XmlEmitter.UsesTabSpacing(collectionXElementParent);
        
        XText leftInnerPadding = collectionXElementParent.Nodes().Count() > 0 ? (usesTabs ? new XText("\t") : new XText("    ")) : XmlEmitter.GetLeftPadding(collectionXElementParent, 1, true, usesTabs);
        XText leftOuterPadding = XmlEmitter.GetLeftPadding(collectionXElementParent, 0, true, usesTabs);
        
        if (leftInnerPadding != null && leftOuterPadding != null)
        {
          collectionXElementParent.Add(new object[] { leftInnerPadding, newItemXObject, leftOuterPadding });
        }
        else
        {
          collectionXElementParent.Add(newItemXObject);
        }
      }
      else if (parentElement != null)
      {
        if (index == 0)
        {
          parentElement.AddBeforeSelf(newItemXObject);
        }
        else
        {
          XText padding = XmlEmitter.GetLeftPadding(parentElement, 0, true);
          if (padding != null)
          {
            parentElement.AddAfterSelf(padding, newItemXObject);
          }
          else
          {
            parentElement.AddAfterSelf(Environment.NewLine, newItemXObject);
          }
        }
      }
    }
    
    private void IRFlowVectors_EmitCollectionAddWithWrapperXml(int startingIndex, int count, BimlFileManager bimlFileManager, bool buildFromScratch)
    {
      XElement collectionXElementParent = null;
      
      if (IRFlowVectors.BoundXObject != null && IRFlowVectors.BoundXObject.XObject != null)
      {
        if (buildFromScratch)
        {
          ((XElement)IRFlowVectors.BoundXObject.XObject).RemoveAll();
        }
      }
      else if (IRFlowVectors.Count == count && count > 0)
      {
        // The wrapper element is named IRFlowVectors in the schema namespace.
        collectionXElementParent = XmlEmitter.CreateCollectionXmlElement(IRFlowVectors, "IRFlowVectors", "http://schemas.ixvatro.com/FlowModel.xsd");
      }
      
      if (collectionXElementParent != null)
      {
        XElement parentElement = (XElement)BoundXObject.XObject;
        var usesTabs = XmlEmitter.UsesTabSpacing(parentElement);

        XText leftInnerPadding = null;
        if (parentElement.Nodes().Count() > 0)
        {
          leftInnerPadding = usesTabs ? new XText("\t") : new XText("    ");
        }
        else
        {
          leftInnerPadding = XmlEmitter.GetLeftPadding(parentElement, 1, true, usesTabs);
        }
        XText leftOuterPadding = XmlEmitter.GetLeftPadding(parentElement, 0, true, usesTabs);

        if (leftInnerPadding != null && leftOuterPadding != null)
        {
          parentElement.Add(new object[] { leftInnerPadding, collectionXElementParent, leftOuterPadding });
        }
        else
        {
          parentElement.Add(collectionXElementParent);
        }
      }
        
      for (int i = 0; i < count; i++)
      {
        IRFlowVectors_EmitCollectionAddXml(startingIndex + i, bimlFileManager);
      }
    }
    
    private void IRFlowVectors_EmitCollectionRemoveXml(int index, AstEngineCollectionAction action)
    {
      XElement removedItem = XmlEmitter.GetTargetCollectionXElement(IRFlowVectors, action.OldStartingIndex + index, true);
      
      if (removedItem != null)
      {
        XText emittedWhitespaceElement = removedItem.PreviousNode as XText;
    
        while (emittedWhitespaceElement != null && emittedWhitespaceElement.ToString().Trim().Length == 0)
        {
          XText previousWhitespaceElement = emittedWhitespaceElement.PreviousNode as XText;
          emittedWhitespaceElement.Remove();
          emittedWhitespaceElement = previousWhitespaceElement;
        }
    
        removedItem.Remove();
      }
    }
    
    private void IRFlowVectors_EmitCollectionClearXml()
    {
      // Mirrors the phase clear: the wrapper and the binding both go, so the next add starts over.
      if (IRFlowVectors.BoundXObject != null && IRFlowVectors.BoundXObject.XObject != null && IRFlowVectors.BoundXObject.XObject.Parent != null)
      {
        ((XElement)IRFlowVectors.BoundXObject.XObject).Remove();
        IRFlowVectors.BoundXObject = null;
      }
    }
    
    private void IRFlowVectors_EmitCollectionMoveXml(int oldIndex, int newIndex)
    {
      if (IRFlowVectors.Count > 1 && oldIndex != newIndex)
      {
        XElement moveItem;
        XElement previousItem;
        
        moveItem = XmlEmitter.GetTargetCollectionXElement(IRFlowVectors, oldIndex, true);
        moveItem.Remove();
        
        if (newIndex == IRFlowVectors.Count - 1)
        {
          previousItem = XmlEmitter.GetTargetCollectionXElement(IRFlowVectors, newIndex - 1, true);
          previousItem.AddAfterSelf(moveItem);
        }
        else
        {
          XElement nextItem;
          nextItem = XmlEmitter.GetTargetCollectionXElement(IRFlowVectors, newIndex, true);
          nextItem.AddBeforeSelf(moveItem);
        }
      }
    }
    
    private void IRFlowVectors_EmitCollectionReplaceXml(int index)
    {
      XElement replaceItem;
      replaceItem = XmlEmitter.GetTargetCollectionXElement(IRFlowVectors, index, true);
      
      var newItem = IRFlowVectors[index];
      var xConcreteName = XName.Get("IRFlowVector", "http://schemas.ixvatro.com/FlowModel.xsd");
      newItem.ParentItem = this;
      
      XObject newItemXObject = XmlEmitter.ChangeXObjectName(newItem.BoundXObject.XObject, xConcreteName);
      newItem.BoundXObject = new XObjectMapping(newItemXObject, "IRFlowVectors");
      
      replaceItem.ReplaceWith(newItemXObject);
    }
    #endregion
    #endregion
    #endregion
    
    #region Implementation
    
    /// <summary>
    /// Removes the emitted XML element for a bound collection
    /// </summary>
    private void RemoveCollectionXmlElement(IXObjectMappingProvider collection)
    {
      // Removes every text node directly before the wrapper, blank or not, then the wrapper
      // itself, and clears the binding so a later add recreates it; the previous node is read
      // before each removal so the walk keeps moving backwards.
      if (collection.BoundXObject != null)
      {
        XElement collectionElement = collection.BoundXObject.XObject as XElement;
        if (collectionElement != null)
        {
          XText emittedWhitespaceElement = collectionElement.PreviousNode as XText;
          XText previousWhitespaceElement;

          while (emittedWhitespaceElement != null)
          {
            previousWhitespaceElement = emittedWhitespaceElement.PreviousNode as XText;
            emittedWhitespaceElement.Remove();
            emittedWhitespaceElement = previousWhitespaceElement;
          }

          collectionElement.Remove();
          collection.BoundXObject = null;
        }
      }
      
      // This checks the workflow's own element: if it holds no child element any more, its
      // remaining nodes are removed so it is left empty.
      XElement parentElement = BoundXObject.XObject as XElement;
      if (parentElement != null && !parentElement.HasElements)
      {
        parentElement.RemoveNodes();
      }
    }
    #endregion
    
    #region Validation
    
    private void InitializeAstNode()
    {
      // Each list gets this workflow as parent and notification target plus its own name, which
      // routes its change notifications to NotifyCollectionPropertyChanged under that name.
      _phases = new VulcanCollection<Phase>() { ParentItem = this, PropertyChangeNotificationTarget = this, PropertyName = "Phases" };
      _iRFlowVectors = new VulcanCollection<IRFlowVector>() { ParentItem = this, PropertyChangeNotificationTarget = this, PropertyName = "IRFlowVectors" };
    }
    
    public override void Validate(ValidationReporter validationReporter)
    {
      // No workflow-specific rules are checked; validation is entirely the base item's.
      base.Validate(validationReporter);
    }
    
    public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
    {
      // Collects the base definitions, then the phases, then the flow vectors, in list order; only
      // direct children are added, not their own definitions, and a list not yet created is
      // skipped.
      VulcanCollection<IFrameworkItem> definedItems = new VulcanCollection<IFrameworkItem>();
      definedItems.AddRange(base.DefinedAstNodes());
      
      if (_phases != null)
      {
        foreach (var item in _phases)
        {
          definedItems.Add(item);
        }
      }
      if (_iRFlowVectors != null)
      {
        foreach (var item in _iRFlowVectors)
        {
          definedItems.Add(item);
        }
      }
      return definedItems;
    }

  public override System.Xml.Linq.XName GetXObjectName() {
    // Picks the element name from where the workflow sits. Under a PhaseWorkflowConfiguration as
    // DefaultPhaseWorkflow it is an unqualified DefaultPhaseWorkflowName element, as a
    // PhaseWorkflows entry it is a namespaced PhaseWorkflow element, and elsewhere the base name
    // applies; a null bound property name always takes the first branch, whatever the parent.
    if ((this.ParentItem is PhaseWorkflowConfiguration && this.BoundXObject.PropertyName == "DefaultPhaseWorkflow") || this.BoundXObject.PropertyName == null) {
      System.Xml.Linq.XName xn = System.Xml.Linq.XName.Get("DefaultPhaseWorkflowName"); // No namespace here, "" is a valid namespace
      return xn;
    }
    else if ((this.ParentItem is PhaseWorkflowConfiguration && this.BoundXObject.PropertyName == "PhaseWorkflows") || this.BoundXObject.PropertyName == null) {
      System.Xml.Linq.XName xn = System.Xml.Linq.XName.Get("PhaseWorkflow", "http://schemas.ixvatro.com/FlowModel.xsd");
      return xn;
    }
    else {
      return base.GetXObjectName();
    }
  }
    
    public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
    {
      // The workflow reports exactly one binding scope, its own ScopeBoundary.
      return new List<IScopeBoundary>() { ScopeBoundary };
    }
    
    /// <summary>
    /// Duplicates this instance and sets the parent to the current parent.
    /// </summary>
    public override IFrameworkItem Duplicate()
    {
      // All Duplicate overloads lead to the two-argument form: a missing parent defaults to the
      // current one, and a missing map to a new empty one.
      return Duplicate(ParentItem);
    }
    
    /// <summary>
    /// Duplicates this instance and sets the parent to the current parent.
    /// </summary>
    public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
    {
      return Duplicate(ParentItem, duplicateMapping);
    }
    
    /// <summary>
    /// Duplicates this instance and sets the parent to the one provided.
    /// </summary>
    public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
    {
      return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
    }
    
    /// <summary>
    /// Duplicates this instance and sets the parent to the one provided.
    /// </summary>
    public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
    {
      // Ensure all realized items have mappings
      SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
      // The map must hold entries for this workflow and for every phase and flow vector below it,
      // or the lookups here and in DuplicateInto throw KeyNotFoundException.
      DuplicateInto(duplicateMapping[this], duplicateMapping);
      return duplicateMapping[this];
    }
    
    /// <summary>
    /// Duplicates this instance and assigns it to a target item provided.
    /// </summary>
    public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
    {
      base.DuplicateInto(targetItem, duplicateMapping);
      // A null target, or one not derived from PhaseWorkflow, is rejected with ArgumentException;
      // subclasses are accepted.
      if (targetItem == null || !(typeof(PhaseWorkflow)).IsAssignableFrom(targetItem.GetType()))
      {
        throw new ArgumentException("Provided target node is not of the correct type.");
      }
      
      PhaseWorkflow newItem = (PhaseWorkflow)targetItem;
      
      foreach (var childNode in this.Phases)
      {
        // Each child's copy is taken from the map, appended to the target list and only then
        // filled, so the copies keep source order.
        var destinationItem = duplicateMapping[childNode];
        
        newItem.Phases.Add((Phase)(destinationItem));
        childNode.DuplicateInto(destinationItem, duplicateMapping);
      }
      
      foreach (var childNode in this.IRFlowVectors)
      {
        var destinationItem = duplicateMapping[childNode];
        
        newItem.IRFlowVectors.Add((IRFlowVector)(destinationItem));
        childNode.DuplicateInto(destinationItem, duplicateMapping);
      }
    }
    
    public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
    {
      // The husk is an empty workflow under the given parent; the nested initializer sets
      // PropertyName on its existing BoundXObject rather than replacing it, so GetXObjectName on
      // the husk resolves the same element name as the source.
      return new PhaseWorkflow(parentItem){ BoundXObject = { PropertyName = this.BoundXObject.PropertyName } };
    }
    
    #endregion
    
    #region Constructors
    
        public PhaseWorkflow(IFrameworkItem parentItem) : base(parentItem)
        {
            // The lists must exist before anything reads Phases or IRFlowVectors, so they are
            // created here once the base constructor has set the parent.
            InitializeAstNode();
        }
    #endregion
  }
}
