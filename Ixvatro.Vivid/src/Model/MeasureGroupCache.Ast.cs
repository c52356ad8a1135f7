/*
 * Models one measure group of a cube and keeps it in step with an XML element: the
 * MeasureGroupName attribute and two child wrapper elements that list drill-through columns and
 * dimensions by reference name. Changes flow one way. The name setter and the two collections
 * raise change notifications, and the engine then calls EmitXmlForAction, EmitXmlForProperty or
 * EmitAllXml, which rewrite only the matching part of the bound XML. CopyFrom, MergeFrom and the
 * Duplicate family move the name and list contents between items. Duplicate needs a source-to-copy
 * mapping that has been filled before DuplicateInto runs. The constructors build groups from a
 * metadata row, from a single measure, from a plain name, or as the fixed KPI group. OriginalName
 * also records a per-worksheet name in a workbook-wide lookup.
 */
namespace Ixvatro.Vivid.Model
{
    using Microsoft.Office.Tools;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Data;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Xml.Linq;
    using Ixvatro.Flow.FlowFramework.Engine;
    using Ixvatro.Flow.FlowFramework.Engine.Actions;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Flow.FlowFramework.Markup;
    using SchemaType = Ixvatro.Flow.FlowFramework.Markup.SchemaType;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Flow.FlowFramework.Validation;
    using Ixvatro.Utility.Collections;
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.Xml;

    [AstSchemaTypeBinding(@"", @"http://schemas.ixvatro.com/VividCubeModel.xsd")]
    public partial class MeasureGroupCache : MeasureCache
    {
        /// <summary>
        /// Backing value for MeasureGroupName; null means the attribute is removed from the XML on
        /// the next emit.
        /// </summary>
        private string _measureGroupName;
        /// <summary>
        /// Set only when the setter stores a changed value with change events enabled.
        /// MeasureGroupName_EmitSingletonXml writes the attribute only when this is true, so a name
        /// stored with events disabled never reaches the XML.
        /// </summary>
        private bool _isMeasureGroupNameExplicitlySet;
        private int _countSetMeasureGroupName;

        /// <summary>
        /// Both lists are created in InitializeAstNode with this item as parent and notification
        /// target, so their changes come back through NotifyCollectionPropertyChanged under their
        /// property names.
        /// </summary>
        private VulcanCollection<CubeItemCache> _drillthroughColumnList;
        private VulcanCollection<DimensionCache> _dimensions;
        /// <summary>
        /// Backing value for OriginalName; every change also refreshes a workbook-level name
        /// mapping.
        /// </summary>
        private string _originalName;

        [DisplayName(@"Measure Group Name")]
        [AstXNameBinding(@"MeasureGroupName", PropertyRole.Attribute, SchemaType.String, false)]
        [Browsable(true)]
        public string MeasureGroupName
        {
            get
            {
                return this._measureGroupName;
            }
            set
            {
                // Writes are ignored entirely while the node is read-only, unless the
                // framework-wide override is on.
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems == true) || (this.IsAstNodeReadOnly == false))
                {
                    _countSetMeasureGroupName++;
                    // With the change infrastructure disabled the value is stored silently: no
                    // event is raised and the explicit-set flag stays false.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure == true)
                    {
                        this._measureGroupName = value;
                    }
                    else
                    {
                        // Assigning the current value again raises nothing and leaves the
                        // explicit-set flag unchanged.
                        if (this._measureGroupName != value)
                        {
                            string oldValue = this._measureGroupName;
                            this._measureGroupName = value;
                                _isMeasureGroupNameExplicitlySet = true;
                            // The old value is captured before the assignment so listeners receive
                            // both values.
                            this.VulcanOnPropertyChanged("MeasureGroupName", oldValue, this._measureGroupName);
                            // Besides the general event, a notification target, when one is
                            // attached, is told directly that this single-valued property changed.
                            if (this.PropertyChangeNotificationTarget != null)
                            {
                                this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("MeasureGroupName"));
                            }
                        }
                    }
                }
            }
        }

        [DisplayName(@"Drillthrough Column List")]
        [AstXNameBinding(@"DrillthroughColumnList", PropertyRole.Child, SchemaType.Element, true)]
        [Browsable(true)]
        public VulcanCollection<CubeItemCache> DrillthroughColumnList
        {
            get
            {
                return this._drillthroughColumnList;
            }
        }
        
        [DisplayName(@"Dimensions")]
        [AstXNameBinding(@"Dimensions", PropertyRole.Child, SchemaType.Element, true)]
        [Browsable(true)]
        public VulcanCollection<DimensionCache> Dimensions
        {
            get
            {
                return this._dimensions;
            }
        }
        
        /// <summary>
        /// Hooks that NotifyCollectionPropertyChanged calls for its collection properties; a part
        /// of the class may implement them, and without one the calls do nothing.
        /// </summary>
        partial void _drillthroughColumnList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e);
        partial void _dimensions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e);

        /// <summary>
        /// Routes list change notifications by property name to the matching list handler, then
        /// always lets the base class handle them too. Names that match neither list go only to the
        /// base.
        /// </summary>
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
            
            if (propertyName == "DrillthroughColumnList")
            {
                _drillthroughColumnList_CollectionChanged(sender, e);
            }
            
            if (propertyName == "Dimensions")
            {
                _dimensions_CollectionChanged(sender, e);
            }
            
            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        /// <summary>
        /// The base state is copied first. The name and list entries are then taken only when the
        /// source is also a MeasureGroupCache; any other source type gets just the base copy.
        /// </summary>
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            base.CopyFrom(frameworkItem, unboundReferences);
            MeasureGroupCache castedItem = frameworkItem as MeasureGroupCache;
            if (castedItem != null)
            {
                // Goes through the setter, so change notification and the explicit-set flag apply
                // as for any other assignment.
                MeasureGroupName =  castedItem.MeasureGroupName;
                // Entries are appended after any already present, and the same item references as
                // the source's are added. No new items are created and nothing is cleared first.
                foreach (CubeItemCache item in castedItem.DrillthroughColumnList)
                {
                    DrillthroughColumnList.Add(item);
                }
                foreach (DimensionCache item in castedItem.Dimensions)
                {
                    Dimensions.Add(item);
                }
            }
        }

        /// <summary>
        /// Like CopyFrom, but the lists are reconciled position by position instead of appended.
        /// The XML annotation for the name is also moved onto this item.
        /// </summary>
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            MeasureGroupCache castedItem = frameworkItem as MeasureGroupCache;
            
            if (castedItem != null)
            {
                // When the bound element already carries a MeasureGroupName attribute, its
                // IFrameworkItem annotations are replaced with this item. Lookups from that
                // attribute then resolve to this item and not to the merge source.
                XElement parentNode = this.BoundXObject.XObject as XElement;
                var nameVar = XName.Get("MeasureGroupName");
                if (parentNode != null)
                {
                    var att = parentNode.Attribute(nameVar);
                    if (att != null)
                    {
                        att.RemoveAnnotations(typeof (IFrameworkItem));
                        att.AddAnnotation(this);
                    }
                }

                MeasureGroupName =  castedItem.MeasureGroupName;
                
                // The name is set before the lists are merged, so its change notification fires
                // first.
                this.DrillthroughColumnList_MergeCollectionProperty(castedItem.DrillthroughColumnList, unboundReferences, mergeBoundXObjects);
                
                this.Dimensions_MergeCollectionProperty(castedItem.Dimensions, unboundReferences, mergeBoundXObjects);
            }
        }

        /// <summary>
        /// Resizes DrillthroughColumnList to the source's length, walking both lists by index.
        /// Example: source 3 items and target 1 gives a difference of 2. Index 0 inserts source[0]
        /// and index 1 inserts source[1], which brings the difference to 0. Example: source 1 and
        /// target 3 gives -2, and the first pass removes two items at index 0.
        /// </summary>
        private void DrillthroughColumnList_MergeCollectionProperty(VulcanCollection<CubeItemCache> sourceList, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // When requested, the bound XML objects are merged first, before any items are
            // inserted or removed.
            if (mergeBoundXObjects == true)
            {
                Ixvatro.Flow.FlowFramework.Engine.Utility.MergeBoundXObjects(sourceList, DrillthroughColumnList);
            }
            
            int numItemsToBeAdded = sourceList.Count;
            int difference = numItemsToBeAdded - DrillthroughColumnList.Count;
            int index = 0;

            foreach (CubeItemCache castedItem in sourceList)
            {
                if (difference != 0)
                {
                    if (difference > 0)
                    {
                        DrillthroughColumnList.Insert(index, castedItem);
                        difference--;
                    }
                    else
                    {
                        while (difference < 0)
                        {
                            DrillthroughColumnList.RemoveAt(index);
                            difference++;
                        }
                    }
                }

                if (!unboundReferences.Any(item => item.BoundProperty.Name == "DrillthroughColumnList"))
                {
                    DrillthroughColumnList[index] = castedItem;
                }

                index++;
            }

            // Handles the source lists the loop never walks. With an empty source and a target of
            // 2, the loop is skipped and both items are removed here at index 0.
            while (difference < 0)
            {
                DrillthroughColumnList.RemoveAt(index);
                difference++;
            }
        }
        /// <summary>
        /// Same reconciliation as DrillthroughColumnList_MergeCollectionProperty, applied to
        /// Dimensions. Example: source 2 items and target 4 gives a difference of -2, so the first
        /// pass removes two entries at index 0 and the target ends with 2 entries.
        /// </summary>
        private void Dimensions_MergeCollectionProperty(VulcanCollection<DimensionCache> sourceList, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            if (mergeBoundXObjects == true)
            {
                Ixvatro.Flow.FlowFramework.Engine.Utility.MergeBoundXObjects(sourceList, Dimensions);
            }
            
            int numItemsToBeAdded = sourceList.Count;
            int difference = numItemsToBeAdded - Dimensions.Count;
            int index = 0;

            foreach (DimensionCache castedItem in sourceList)
            {
                if (difference != 0)
                {
                    if (difference > 0)
                    {
                        Dimensions.Insert(index, castedItem);
                        difference--;
                    }
                    else
                    {
                        while (difference < 0)
                        {
                            Dimensions.RemoveAt(index);
                            difference++;
                        }
                    }
                }

                if (!unboundReferences.Any(item => item.BoundProperty.Name == "Dimensions"))
                {
                    Dimensions[index] = castedItem;
                }

                index++;
            }

            while (difference < 0)
            {
                Dimensions.RemoveAt(index);
                difference++;
            }
        }

        /// <summary>
        /// Applies one recorded engine action to the XML once the base class has handled its own
        /// properties. Actions on either list must be AstEngineCollectionAction, or the cast throws
        /// InvalidCastException.
        /// </summary>
        public override void EmitXmlForAction(AstEnginePropertyAction action, BimlFileManager bimlFileManager)
        {
            base.EmitXmlForAction(action, bimlFileManager);
            
            if (action.PropertyName == "MeasureGroupName")
            {
                this.MeasureGroupName_EmitSingletonXml();
            }
            
            if (action.PropertyName == "DrillthroughColumnList")
            {
                this.DrillthroughColumnList_EmitCollectionXml((AstEngineCollectionAction)action, bimlFileManager);
            }
            
            if (action.PropertyName == "Dimensions")
            {
                this.Dimensions_EmitCollectionXml((AstEngineCollectionAction)action, bimlFileManager);
            }
        }

        /// <summary>
        /// Refreshes one property in the XML. For a list, only the element at the given index is
        /// rebuilt through the replace path. Other indices and the wrapper element are left
        /// untouched.
        /// </summary>
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            
            if (propertyName == "MeasureGroupName")
            {
                this.MeasureGroupName_EmitSingletonXml();
            }
            
            if (propertyName == "DrillthroughColumnList")
            {
                this.DrillthroughColumnList_EmitCollectionReplaceXml(index);
            }
            
            if (propertyName == "Dimensions")
            {
                this.Dimensions_EmitCollectionReplaceXml(index);
            }
        }
        
        /// <summary>
        /// Rewrites everything this item owns. buildFromScratch is true, so a list that already has
        /// a wrapper has its contents emptied before every entry from 0 to Count is emitted again.
        /// A list with no wrapper and at least one entry gets a new wrapper.
        /// </summary>
        public override void EmitAllXml(BimlFileManager bimlFileManager)
        {
            base.EmitAllXml(bimlFileManager);

            this.MeasureGroupName_EmitSingletonXml();
            this.DrillthroughColumnList_EmitCollectionAddWithWrapperXml(0, DrillthroughColumnList.Count, bimlFileManager, true);
            this.Dimensions_EmitCollectionAddWithWrapperXml(0, Dimensions.Count, bimlFileManager, true);
        }

        /// <summary>
        /// Does nothing when this item has no bound element. A null name removes the attribute. A
        /// non-null name is written only when the explicit-set flag is true; otherwise the
        /// attribute is left as it is.
        /// </summary>
        private void MeasureGroupName_EmitSingletonXml()
        {
            XElement parentNode = this.BoundXObject.XObject as XElement;

            if (parentNode != null)
            {
                if (this.MeasureGroupName == null)
                {
                    var attribute = parentNode.Attribute(XName.Get("MeasureGroupName"));
                    if (attribute != null)
                    {
                        attribute.Remove();
                    }
                }
                else
                {
                    var nameVar = XName.Get("MeasureGroupName");
                    if (_isMeasureGroupNameExplicitlySet)
                    {
                        parentNode.SetAttributeValue(nameVar, this.MeasureGroupName == null ? string.Empty : this.MeasureGroupName.ToString());
                    }
                }
            }
        }
        
        /// <summary>
        /// Maps a list change action to the matching XML edit. Add passes the new items' start
        /// index and count. Remove deletes one element per old item. Clear, Move and Replace each
        /// have their own helper.
        /// </summary>
        private void DrillthroughColumnList_EmitCollectionXml(AstEngineCollectionAction action, BimlFileManager bimlFileManager)
        {
            
            if (action.ActionType == ActionType.Add)
            {
                this.DrillthroughColumnList_EmitCollectionAddWithWrapperXml(action.NewStartingIndex, action.NewItems.Count, bimlFileManager, false);
            }
            
            if (action.ActionType == ActionType.Remove)
            {
                for (int index = action.OldItems.Count - 1; index >= 0; index--)
                {
                    this.DrillthroughColumnList_EmitCollectionRemoveXml(index, action);
                }
                
                // Once the last entry is gone, the now-empty wrapper element and the whitespace
                // before it are removed as well.
                if (DrillthroughColumnList.Count == 0)
                {
                    RemoveCollectionXmlElement(DrillthroughColumnList);
                }
            }
            
            if (action.ActionType == ActionType.Clear)
            {
                this.DrillthroughColumnList_EmitCollectionClearXml();
            }
            
            if (action.ActionType == ActionType.Move)
            {
                this.DrillthroughColumnList_EmitCollectionMoveXml(action.OldStartingIndex, action.NewStartingIndex);
            }
            
            if (action.ActionType == ActionType.Replace)
            {
                this.DrillthroughColumnList_EmitCollectionReplaceXml(action.NewStartingIndex);
            }
        }

        /// <summary>
        /// Builds an element whose text is the item's least-qualified name from this item's
        /// viewpoint, or empty when the slot holds null. It then places the element relative to the
        /// one XmlEmitter returns for the index.
        /// </summary>
        private void DrillthroughColumnList_EmitCollectionAddXml(int index, BimlFileManager bimlFileManager)
        {
            XElement nextCollectionElement = XmlEmitter.GetTargetCollectionXElement(DrillthroughColumnList, index);
            
            XName newElementXName = XName.Get("DrillthroughColumnList", "http://schemas.ixvatro.com/VividCubeModel.xsd");
            XElement newElement = new XElement(newElementXName);
            newElement.Value = this.DrillthroughColumnList[index] == null ? string.Empty : XmlEmitter.GetLeastQualifiedName(this.DrillthroughColumnList[index], this);
            
            // No element came back but the wrapper is bound, so the new element is appended at the
            // end of the wrapper. A wrapper that already has nodes gets a tab or four spaces before
            // it. An empty one gets left padding one level deeper than the wrapper.
            if (nextCollectionElement == null && this.DrillthroughColumnList.BoundXObject.XObject != null)
            {
                XElement parentElement = (XElement)this.DrillthroughColumnList.BoundXObject.XObject;
                bool usesTabSpacing = XmlEmitter.UsesTabSpacing(parentElement);
                XText paddingAfterCollectionStart = parentElement.Nodes().Count() > 0
                                                            ? (usesTabSpacing ? new XText("\t") : new XText("    "))
                                                            : XmlEmitter.GetLeftPadding(parentElement, 1, true, usesTabSpacing);
                XText paddingBeforeCollectionEnd = XmlEmitter.GetLeftPadding(parentElement, 0, true, usesTabSpacing);
                // Padding is added only when both pieces exist; otherwise the bare element is
                // appended without whitespace.
                if (paddingAfterCollectionStart != null && paddingBeforeCollectionEnd != null)
                {
                    parentElement.Add(paddingAfterCollectionStart, newElement, paddingBeforeCollectionEnd);
                }
                else
                {
                    parentElement.Add(newElement);
                }
            }
            else if (nextCollectionElement != null)
            {
                // At index 0 the new element goes directly before the returned element. At any
                // later index it goes after it, preceded by that element's left padding, or by a
                // newline when no padding is available.
                if (index == 0)
                {
                    nextCollectionElement.AddBeforeSelf(newElement);
                }
                else
                {
                    XText paddingBeforeElement = XmlEmitter.GetLeftPadding(nextCollectionElement, 0, true);
                    if (paddingBeforeElement != null)
                    {
                        
						nextCollectionElement.AddAfterSelf(paddingBeforeElement, newElement);
                    }
                    else
                    {
                        nextCollectionElement.AddAfterSelf(new XText(Environment.NewLine), newElement);
                    }
                    }
            }
        }

        /// <summary>
        /// Creates the wrapper element when needed, then emits count entries starting at
        /// startingIndex. A wrapper is created only when the list has none bound yet, count covers
        /// the whole list, and count is above zero. Example: an unbound list of 3 with
        /// startingIndex 0 and count 3 gets a wrapper followed by three entries.
        /// </summary>
        private void DrillthroughColumnList_EmitCollectionAddWithWrapperXml(int startingIndex, int count, BimlFileManager bimlFileManager, bool buildFromScratch)
        {
            XElement newCollectionElement = null;
            if (this.DrillthroughColumnList.BoundXObject == null || this.DrillthroughColumnList.BoundXObject.XObject == null)
            {
                if (this.DrillthroughColumnList.Count == count && count > 0)
                {
                    // this is a new collection, so new up the collection element
                    newCollectionElement = XmlEmitter.CreateCollectionXmlElement(this.DrillthroughColumnList, "DrillthroughColumnList", "http://schemas.ixvatro.com/VividCubeModel.xsd");
                }
            }
            else if (buildFromScratch && this.DrillthroughColumnList.BoundXObject != null && this.DrillthroughColumnList.BoundXObject.XObject != null)
            {
                ((XElement)this.DrillthroughColumnList.BoundXObject.XObject).RemoveAll();
            }

            // A newly created wrapper is attached to this item's element. When that element
            // already has nodes, the leading whitespace is a tab or four spaces, following its
            // existing spacing. When it is empty, the helper computes padding one level in.
            if (newCollectionElement != null)
            {
                XElement parentElement = (XElement)this.BoundXObject.XObject;
                bool usesTabSpacing = XmlEmitter.UsesTabSpacing(parentElement);
                XText tabBeforeElement = null;
                if (parentElement.Nodes().Count() > 0)
                {
                    tabBeforeElement = usesTabSpacing ? new XText("\t") : new XText("    ");
                }
                else
                {
                    tabBeforeElement = XmlEmitter.GetLeftPadding(parentElement, 1, true, usesTabSpacing);
                }
                
                XText tabAfterElement = XmlEmitter.GetLeftPadding(parentElement, 0, true, usesTabSpacing);
                if (tabBeforeElement != null && tabAfterElement != null)
                {
                    parentElement.Add(tabBeforeElement,
                                      newCollectionElement,
                                      tabAfterElement);

                }
                else
                {
                    parentElement.Add(newCollectionElement);
                }
            }

            // Entries are emitted in ascending order, so each one can be placed relative to the
            // entry emitted just before it.
            for (int i = 0; i < count; i++)
            {
                this.DrillthroughColumnList_EmitCollectionAddXml(startingIndex + i, bimlFileManager);
            }
        }

        /// <summary>
        /// Removes the element for the old item at OldStartingIndex plus the offset.
        /// Whitespace-only text nodes directly before it are removed first, so no blank lines are
        /// left behind. A missing element is ignored.
        /// </summary>
        private void DrillthroughColumnList_EmitCollectionRemoveXml(int index, AstEngineCollectionAction action)
        {
            XElement oldNode = XmlEmitter.GetTargetCollectionXElement(this.DrillthroughColumnList, action.OldStartingIndex + index, true);
            
            if (oldNode != null)
            {
                // remove extra spaces
                XText textRemoved = oldNode.PreviousNode as XText;
				// The walk stops at the first non-blank text node or at any non-text node, so it
				// never removes real content.
				while (textRemoved != null && textRemoved.ToString().Trim().Length == 0)
                {
                    XText previousText = textRemoved.PreviousNode as XText;
                    textRemoved.Remove();
                    textRemoved = previousText;
                }
                
                oldNode.Remove();
            }
        }

        /// <summary>
        /// Drops the whole wrapper element and unbinds the list from it, so a later add has to
        /// create a fresh wrapper. This runs only when the wrapper is still attached to a parent.
        /// </summary>
        private void DrillthroughColumnList_EmitCollectionClearXml()
        {
            if (this.DrillthroughColumnList.BoundXObject != null && this.DrillthroughColumnList.BoundXObject.XObject != null && this.DrillthroughColumnList.BoundXObject.XObject.Parent != null)
            {
                ((XElement)this.DrillthroughColumnList.BoundXObject.XObject).Remove();
                this.DrillthroughColumnList.BoundXObject = null;
            }
        }

        /// <summary>
        /// Ignored when the list has fewer than two entries or the indices match. Otherwise the
        /// element is detached and placed again by index. Example: with four entries and newIndex
        /// 3, it goes after the element found for index 2. For newIndex 1 it goes before the
        /// element found for index 1.
        /// </summary>
        private void DrillthroughColumnList_EmitCollectionMoveXml(int oldIndex, int newIndex)
        {
			if (this.DrillthroughColumnList.Count > 1 && oldIndex != newIndex)
            {
                XElement elementToMove = XmlEmitter.GetTargetCollectionXElement(this.DrillthroughColumnList, oldIndex, true);

                // we're going to remove the element and move it - it will handle all other 
                // elements moving and so on
                elementToMove.Remove();

				if (newIndex == this.DrillthroughColumnList.Count - 1)
                {
                    // this element is the last item in the collection - add it after the new previous item
                    XElement previousElement = XmlEmitter.GetTargetCollectionXElement(this.DrillthroughColumnList, newIndex - 1, true);
                    previousElement.AddAfterSelf(elementToMove);
                }
                else
                {
                    // add it before that element - to move it up (can't use newIndex - will get negative one if move is down one)
                    XElement nextElement = XmlEmitter.GetTargetCollectionXElement(this.DrillthroughColumnList, newIndex, true);
                    nextElement.AddBeforeSelf(elementToMove);
                }
            }
        }

        /// <summary>
        /// Builds a fresh element from the entry now at this index and swaps it in for the old one.
        /// Surrounding whitespace stays as it was.
        /// </summary>
        private void DrillthroughColumnList_EmitCollectionReplaceXml(int index)
        {
            XElement oldNode = XmlEmitter.GetTargetCollectionXElement(this.DrillthroughColumnList, index, true);
        
            XName newElementXName = XName.Get("DrillthroughColumnList", "http://schemas.ixvatro.com/VividCubeModel.xsd");
            XElement newElement = new XElement(newElementXName);
            newElement.Value = this.DrillthroughColumnList[index] == null ? string.Empty : XmlEmitter.GetLeastQualifiedName(this.DrillthroughColumnList[index], this);
            
            oldNode.ReplaceWith(newElement);
        }
        
        /// <summary>
        /// Dimensions counterpart of DrillthroughColumnList_EmitCollectionXml, with the same
        /// mapping from action type to XML edit.
        /// </summary>
        private void Dimensions_EmitCollectionXml(AstEngineCollectionAction action, BimlFileManager bimlFileManager)
        {
            
            if (action.ActionType == ActionType.Add)
            {
                this.Dimensions_EmitCollectionAddWithWrapperXml(action.NewStartingIndex, action.NewItems.Count, bimlFileManager, false);
            }
            
            if (action.ActionType == ActionType.Remove)
            {
                for (int index = action.OldItems.Count - 1; index >= 0; index--)
                {
                    this.Dimensions_EmitCollectionRemoveXml(index, action);
                }
                
                // As with drill-through columns, an empty list loses its wrapper element.
                if (Dimensions.Count == 0)
                {
                    RemoveCollectionXmlElement(Dimensions);
                }
            }
            
            if (action.ActionType == ActionType.Clear)
            {
                this.Dimensions_EmitCollectionClearXml();
            }
            
            if (action.ActionType == ActionType.Move)
            {
                this.Dimensions_EmitCollectionMoveXml(action.OldStartingIndex, action.NewStartingIndex);
            }
            
            if (action.ActionType == ActionType.Replace)
            {
                this.Dimensions_EmitCollectionReplaceXml(action.NewStartingIndex);
            }
        }

        /// <summary>
        /// Dimensions counterpart of DrillthroughColumnList_EmitCollectionAddXml. The element text
        /// is the dimension's least-qualified name, or empty for a null slot.
        /// </summary>
        private void Dimensions_EmitCollectionAddXml(int index, BimlFileManager bimlFileManager)
        {
            XElement nextCollectionElement = XmlEmitter.GetTargetCollectionXElement(Dimensions, index);
            
            XName newElementXName = XName.Get("Dimensions", "http://schemas.ixvatro.com/VividCubeModel.xsd");
            XElement newElement = new XElement(newElementXName);
            newElement.Value = this.Dimensions[index] == null ? string.Empty : XmlEmitter.GetLeastQualifiedName(this.Dimensions[index], this);
            
            // Append path used when XmlEmitter returns no element but the Dimensions wrapper is
            // bound.
            if (nextCollectionElement == null && this.Dimensions.BoundXObject.XObject != null)
            {
                XElement parentElement = (XElement)this.Dimensions.BoundXObject.XObject;
                bool usesTabSpacing = XmlEmitter.UsesTabSpacing(parentElement);
                XText paddingAfterCollectionStart = parentElement.Nodes().Count() > 0
                                                            ? (usesTabSpacing ? new XText("\t") : new XText("    "))
                                                            : XmlEmitter.GetLeftPadding(parentElement, 1, true, usesTabSpacing);
                XText paddingBeforeCollectionEnd = XmlEmitter.GetLeftPadding(parentElement, 0, true, usesTabSpacing);
                if (paddingAfterCollectionStart != null && paddingBeforeCollectionEnd != null)
                {
                    parentElement.Add(paddingAfterCollectionStart, newElement, paddingBeforeCollectionEnd);
                }
                else
                {
                    parentElement.Add(newElement);
                }
            }
            else if (nextCollectionElement != null)
            {
                // Index 0 goes before the returned element; later indices go after it, with
                // padding or a newline in front.
                if (index == 0)
                {
                    nextCollectionElement.AddBeforeSelf(newElement);
                }
                else
                {
                    XText paddingBeforeElement = XmlEmitter.GetLeftPadding(nextCollectionElement, 0, true);
                    if (paddingBeforeElement != null)
                    {
                        
						nextCollectionElement.AddAfterSelf(paddingBeforeElement, newElement);
                    }
                    else
                    {
                        nextCollectionElement.AddAfterSelf(new XText(Environment.NewLine), newElement);
                    }
                    }
            }
        }

        /// <summary>
        /// Dimensions counterpart of the drill-through wrapper logic. Example: an unbound list of 2
        /// with count 2 gets a new wrapper and then entries 0 and 1.
        /// </summary>
        private void Dimensions_EmitCollectionAddWithWrapperXml(int startingIndex, int count, BimlFileManager bimlFileManager, bool buildFromScratch)
        {
            XElement newCollectionElement = null;
            if (this.Dimensions.BoundXObject == null || this.Dimensions.BoundXObject.XObject == null)
            {
                if (this.Dimensions.Count == count && count > 0)
                {
                    // this is a new collection, so new up the collection element
                    newCollectionElement = XmlEmitter.CreateCollectionXmlElement(this.Dimensions, "Dimensions", "http://schemas.ixvatro.com/VividCubeModel.xsd");
                }
            }
            else if (buildFromScratch && this.Dimensions.BoundXObject != null && this.Dimensions.BoundXObject.XObject != null)
            {
                ((XElement)this.Dimensions.BoundXObject.XObject).RemoveAll();
            }

            // The new wrapper is placed inside this item's bound element, padded the same way as
            // the drill-through wrapper.
            if (newCollectionElement != null)
            {
                XElement parentElement = (XElement)this.BoundXObject.XObject;
                bool usesTabSpacing = XmlEmitter.UsesTabSpacing(parentElement);
                XText tabBeforeElement = null;
                if (parentElement.Nodes().Count() > 0)
                {
                    tabBeforeElement = usesTabSpacing ? new XText("\t") : new XText("    ");
                }
                else
                {
                    tabBeforeElement = XmlEmitter.GetLeftPadding(parentElement, 1, true, usesTabSpacing);
                }
                
                XText tabAfterElement = XmlEmitter.GetLeftPadding(parentElement, 0, true, usesTabSpacing);
                if (tabBeforeElement != null && tabAfterElement != null)
                {
                    parentElement.Add(tabBeforeElement,
                                      newCollectionElement,
                                      tabAfterElement);

                }
                else
                {
                    parentElement.Add(newCollectionElement);
                }
            }

            for (int i = 0; i < count; i++)
            {
                this.Dimensions_EmitCollectionAddXml(startingIndex + i, bimlFileManager);
            }
        }

        /// <summary>
        /// Dimensions counterpart of the remove helper. Trailing blank text before the element goes
        /// first, then the element itself.
        /// </summary>
        private void Dimensions_EmitCollectionRemoveXml(int index, AstEngineCollectionAction action)
        {
            XElement oldNode = XmlEmitter.GetTargetCollectionXElement(this.Dimensions, action.OldStartingIndex + index, true);
            
            if (oldNode != null)
            {
                // remove extra spaces
                XText textRemoved = oldNode.PreviousNode as XText;
				while (textRemoved != null && textRemoved.ToString().Trim().Length == 0)
                {
                    XText previousText = textRemoved.PreviousNode as XText;
                    textRemoved.Remove();
                    textRemoved = previousText;
                }
                
                oldNode.Remove();
            }
        }

        /// <summary>
        /// Removes and unbinds the Dimensions wrapper, so the next add recreates it.
        /// </summary>
        private void Dimensions_EmitCollectionClearXml()
        {
            if (this.Dimensions.BoundXObject != null && this.Dimensions.BoundXObject.XObject != null && this.Dimensions.BoundXObject.XObject.Parent != null)
            {
                ((XElement)this.Dimensions.BoundXObject.XObject).Remove();
                this.Dimensions.BoundXObject = null;
            }
        }

        /// <summary>
        /// Dimensions counterpart of the move helper, with the same index rule: the last position
        /// goes after the element for newIndex minus one, and any other position goes before the
        /// element for newIndex.
        /// </summary>
        private void Dimensions_EmitCollectionMoveXml(int oldIndex, int newIndex)
        {
			if (this.Dimensions.Count > 1 && oldIndex != newIndex)
            {
                XElement elementToMove = XmlEmitter.GetTargetCollectionXElement(this.Dimensions, oldIndex, true);

                // we're going to remove the element and move it - it will handle all other 
                // elements moving and so on
                elementToMove.Remove();

				if (newIndex == this.Dimensions.Count - 1)
                {
                    // this element is the last item in the collection - add it after the new previous item
                    XElement previousElement = XmlEmitter.GetTargetCollectionXElement(this.Dimensions, newIndex - 1, true);
                    previousElement.AddAfterSelf(elementToMove);
                }
                else
                {
                    // add it before that element - to move it up (can't use newIndex - will get negative one if move is down one)
                    XElement nextElement = XmlEmitter.GetTargetCollectionXElement(this.Dimensions, newIndex, true);
                    nextElement.AddBeforeSelf(elementToMove);
                }
            }
        }

        /// <summary>
        /// Replaces the element at the index with one rebuilt from the current dimension entry.
        /// </summary>
        private void Dimensions_EmitCollectionReplaceXml(int index)
        {
            XElement oldNode = XmlEmitter.GetTargetCollectionXElement(this.Dimensions, index, true);
        
            XName newElementXName = XName.Get("Dimensions", "http://schemas.ixvatro.com/VividCubeModel.xsd");
            XElement newElement = new XElement(newElementXName);
            newElement.Value = this.Dimensions[index] == null ? string.Empty : XmlEmitter.GetLeastQualifiedName(this.Dimensions[index], this);
            
            oldNode.ReplaceWith(newElement);
        }
        
        /// <summary>
        /// Shared by both lists once they become empty. All consecutive text nodes before the
        /// wrapper are removed with it, and the list is unbound.
        /// </summary>
        private void RemoveCollectionXmlElement(IXObjectMappingProvider collection)
        {
            if (collection.BoundXObject != null)
            {
                XElement elementToRemove = collection.BoundXObject.XObject as XElement;
                if (elementToRemove != null)
                {
                    XText whitespace = elementToRemove.PreviousNode as XText;
                    while (whitespace != null)
                    {
                        XText prev = whitespace.PreviousNode as XText;
                        whitespace.Remove();
                        whitespace = prev;
                    }

                    elementToRemove.Remove();
                    collection.BoundXObject = null;
                }
            }

            // If this group's own element is left with no child elements, its remaining text
            // nodes are cleared too, so it holds no stray whitespace.
            XElement parentElement = this.BoundXObject.XObject as XElement;
            if (parentElement != null && !parentElement.HasElements)
            {
                parentElement.RemoveNodes();
            }
        }

        /// <summary>
        /// Must run from the constructor before either list is used. The PropertyName given to each
        /// list is the string NotifyCollectionPropertyChanged and the emit methods compare against.
        /// </summary>
        private void InitializeAstNode()
        {
            this._drillthroughColumnList = new VulcanCollection<CubeItemCache>
                                              {
                                                  ParentItem = this,
                                                  PropertyChangeNotificationTarget = this,
                                                  PropertyName = @"DrillthroughColumnList"
                                              };
            
            this._dimensions = new VulcanCollection<DimensionCache>
                                              {
                                                  ParentItem = this,
                                                  PropertyChangeNotificationTarget = this,
                                                  PropertyName = @"Dimensions"
                                              };
        }

        /// <summary>
        /// Adds no checks of its own; validation is entirely the base class's.
        /// </summary>
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
        }

        /// <summary>
        /// Returns a new collection holding only the base class's defined nodes; this type adds
        /// none.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> itemList = new VulcanCollection<IFrameworkItem>();
            itemList.AddRange(base.DefinedAstNodes());
            
            return itemList;
        }
        
        public override XName GetXObjectName()
        {
            return base.GetXObjectName();
        }
        
        /// <summary>
        /// Each measure group defines exactly one binding scope, its own ScopeBoundary.
        /// </summary>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            return new List<IScopeBoundary> { ScopeBoundary };
        }

        /// <summary>
        /// The parameterless and mapping-only overloads duplicate under the current parent. All
        /// overloads end in the four-argument form.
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
        
        /// <summary>
        /// After the symbol table call, duplicateMapping must contain an entry for this item and
        /// for every list entry, or the dictionary lookups throw KeyNotFoundException.
        /// </summary>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            
            this.DuplicateInto(duplicateMapping[this], duplicateMapping);
            
            return duplicateMapping[this];
        }

        /// <summary>
        /// The base class copies its state first and the type check follows, so a wrong target has
        /// already received the base state when the ArgumentException is thrown.
        /// </summary>
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            
            if (targetItem == null || !typeof(MeasureGroupCache).IsAssignableFrom(targetItem.GetType()))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            MeasureGroupCache castedTargetItem = (MeasureGroupCache)targetItem;
            
            castedTargetItem.MeasureGroupName = this.MeasureGroupName;
            
            IFrameworkItem newDimensionForDrillthroughColumnList;
            // Each list entry is swapped for its counterpart from the mapping, so the duplicate
            // refers to duplicated items and not the originals.
            foreach (CubeItemCache item in this.DrillthroughColumnList)
            {
                newDimensionForDrillthroughColumnList = duplicateMapping[item];

                castedTargetItem.DrillthroughColumnList.Add((CubeItemCache)newDimensionForDrillthroughColumnList);
            }

            IFrameworkItem newDimensionForDimensions;
            foreach (DimensionCache item in this.Dimensions)
            {
                newDimensionForDimensions = duplicateMapping[item];

                castedTargetItem.Dimensions.Add((DimensionCache)newDimensionForDimensions);
            }
        }

        /// <summary>
        /// Creates an empty item under the given parent that carries only the bound property name
        /// of this item's XML mapping. The name and lists are filled in later by DuplicateInto.
        /// </summary>
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            MeasureGroupCache newItem = new MeasureGroupCache(parentItem)
            {
                BoundXObject =
                {
                    PropertyName = this.BoundXObject.PropertyName
                }
            };
            return newItem;
        }
        
        /// <summary>
        /// Every other constructor chains here, so both lists always exist once construction ends.
        /// </summary>
        public MeasureGroupCache(IFrameworkItem parentItem)
            : base(parentItem)
        {
            this.InitializeAstNode();    
        }
        /// <summary>
        /// Reads the group name, description and caption from a metadata row. With a null row these
        /// stay unset, and Name becomes null because it copies MeasureGroupName.
        /// </summary>
        public MeasureGroupCache(DataRow row, CubeCache cube)
            : this(cube)
        {
            if (row != null)
            {
                MeasureGroupName = row["MEASUREGROUP_NAME"].ToString();
                Description = row["DESCRIPTION"].ToString();
                Caption = row["MEASUREGROUP_CAPTION"].ToString();
            }

            Name = MeasureGroupName;
        }

        /// <summary>
        /// Wraps a single measure in a group named after that measure's group. A null measure
        /// returns early, leaving the name, caption and measure list empty.
        /// </summary>
        public MeasureGroupCache(MeasureCache measure, CubeCache cube)
            : this(cube)
        {
            if (measure == null)
            {
                return;
            }

            MeasureGroupName = measure.MeasureGroup;
            // A measure with no group name lands in a group called "Values", and the caption
            // copies that choice.
            Name = string.IsNullOrEmpty(MeasureGroupName) ? "Values" : MeasureGroupName;

            Caption = Name;

            Measures.Add(measure);
        }

        public MeasureGroupCache(CubeCache cube, string name)
            : this(cube)
        {
            MeasureGroupName = name;

            Name = name;

            Caption = name;
        }

        /// <summary>
        /// Builds the fixed KPI group. Passing false throws ArgumentException, so the flag only
        /// marks which constructor is meant.
        /// </summary>
        public MeasureGroupCache(bool isKpi, CubeCache cube)
            : this(cube)
        {
            if (!isKpi)
            {
                throw new ArgumentException(@"Not a KPI", @"isKpi");
            }

            MeasureGroupName = @"KPIs";
            Description = "Set of KPIs";

            Caption = @"KPIs";
            Name = MeasureGroupName;
        }

        /// <summary>
        /// Computed on each read from this item's children of type MeasureCache; no separate list
        /// is stored.
        /// </summary>
        public VulcanCollection<MeasureCache> Measures {
            get
            {
                return GetChildrenOfTypeT<MeasureCache>();
            }
        }

        /// <summary>
        /// Each real change rewrites the lookup entry for this group. The key joins the worksheet
        /// name, the pivot table name and Name, separated by ":?:", and the value is NonUniqueName.
        /// Assigning the same value does nothing.
        /// </summary>
        public string OriginalName
        {
            get
            {
                return this._originalName;
            }
            set
            {
                if (this._originalName != value)
                {
                    this._originalName = value;

                    // Update the mapping of NonUniqueNames to the item name
                    string f = string.Format(System.Globalization.CultureInfo.CurrentCulture,
                        @"{0}:?:{1}:?:{2}", 
                        this.Cube.PivotTableManager.Worksheet.Name, 
                        this.Cube.PivotTableManager.PivotTableExcel.Name,
                        Name);

                    string tmp;
                    // The old entry for the same key is removed before adding, because
                    // Dictionary.Add throws on a duplicate key. The workbook must already have a
                    // mapping, or the indexer throws.
                    if (VividAddIn.WorkbookContextIsHiddenMapping[Cube.Workbook].TryGetValue(f, out tmp))
                    {
                        VividAddIn.WorkbookContextIsHiddenMapping[Cube.Workbook].Remove(f);
                    }
                    
                    VividAddIn.WorkbookContextIsHiddenMapping[Cube.Workbook].Add(f, NonUniqueName);

                    OnPropertyChanged("OriginalName");
                }
            }
        }
    }
}
