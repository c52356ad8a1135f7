/*
 * Holds one cube dimension's layout state for a pivot table (visible members, the current page
 * filter, whether several page items may be chosen, and two dimension-type values) and mirrors
 * every change into the element it is bound to in the XML model. Property setters record an
 * explicit-set flag and raise change notifications; the framework then calls EmitXmlForAction or
 * EmitXmlForProperty, which send each property to its own writer that edits attributes or child
 * elements in place and keeps whitespace padding tidy. CopyFrom, MergeFrom, DuplicateInto and
 * CopyMyVisibleItems move this state between instances. GetPivotField searches the Excel pivot
 * table's row and column fields for the field that belongs to this item.
 */
namespace Ixvatro.Vivid.Model
{
    using System;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Flow.FlowFramework.Engine;
    using Ixvatro.Flow.FlowFramework.Engine.Actions;
    using System.ComponentModel;
    using Ixvatro.Flow.FlowFramework.Validation;
    using System.Linq;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Xml.Linq;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.Xml;
    using Ixvatro.Flow.FlowFramework.Markup;
    using SchemaType = Ixvatro.Flow.FlowFramework.Markup.SchemaType;
    using System.Data.SqlTypes;
    using Ixvatro.Utility.Collections;
    
    [AstSchemaTypeBindingAttribute("", Ixvatro.Vivid.DataContracts.VividNamespace.AddInNamespace + "VividCubeModel.xsd")]
    public partial class DimensionItemCache : CubeItemCache
    {
        // Declaration of Collections
        private Ixvatro.Utility.Collections.VulcanCollection<global::System.String> _visibleItems;
        
        // Declaration of Optional Member Variables
        private global::System.String _currentPageName;
        /// <summary>
        /// Set only on a real change made through the setter; the XML writer writes the
        /// CurrentPageName attribute only when this is true, so a value that was never assigned
        /// stays out of the file.
        /// </summary>
        private bool _isCurrentPageNameExplicitlySet;
        private int _countSetCurrentPageName = 0;
        private global::System.Boolean _enableMultiplePageItems;
        /// <summary>
        /// Same role as the CurrentPageName flag: EnableMultiplePageItems_EmitSingletonXml writes
        /// the attribute only when this is true, so the default false is never written on its own.
        /// </summary>
        private bool _isEnableMultiplePageItemsExplicitlySet;
        private int _countSetEnableMultiplePageItems = 0;
        private global::Ixvatro.Vivid.Model.DimensionCacheType _dimensionType;
        /// <summary>
        /// Gates DimensionType_EmitSingletonXml, which writes the attribute only once a real change
        /// has gone through the setter.
        /// </summary>
        private bool _isDimensionTypeExplicitlySet;
        private int _countSetDimensionType = 0;
        private global::Ixvatro.Vivid.Model.DimensionCacheType _dimensionTypeCustom;
        /// <summary>
        /// Gates DimensionTypeCustom_EmitSingletonXml in the same way as the other explicit-set
        /// flags.
        /// </summary>
        private bool _isDimensionTypeCustomExplicitlySet;
        private int _countSetDimensionTypeCustom = 0;
        
        // Declaration of properties.
        [AstXNameBindingAttribute("VisibleItems", PropertyRole.Normal, SchemaType.Annotation, true)]
        [DisplayName(@"Visible Items")]
        [Browsable(true)]
        public Ixvatro.Utility.Collections.VulcanCollection<global::System.String> VisibleItems
        {
            // No setter: the collection is created once in InitializeAstNode, and callers change
            // its contents rather than replace it.
            get { return this._visibleItems; }
        }
        
        [AstXNameBindingAttribute("CurrentPageName", PropertyRole.Normal, SchemaType.Attribute, false)]
        [DisplayName(@"Current Page Name")]
        [Browsable(true)]
        public global::System.String CurrentPageName
        {
            get { return this._currentPageName; }
            set
            {
                // Writes are dropped without error when the node is read-only, unless the global
                // override is on.
                if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    this._countSetCurrentPageName++;

                    // In this case, just short circuit the event infrastructure and set the value of backing variable directly
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        // This fast path skips the explicit-set flag, so a value stored here is
                        // not written by CurrentPageName_EmitSingletonXml unless the flag was
                        // already set by an earlier change.
                        _currentPageName = value;
                        return;
                    }
                    
                    // Assigning the same string again raises no notification and leaves the
                    // explicit-set flag untouched.
                    if (this._currentPageName != value)
                    {
                        global::System.String oldValue = this._currentPageName;
                        this._currentPageName = value;    
                        this._isCurrentPageNameExplicitlySet = true;
                        // The old value goes into the change record along with the new one;
                        // NotifySingletonPropertyChanged then tells the owning target so the XML
                        // writer can react to this property by name.
                        this.VulcanOnPropertyChanged("CurrentPageName", oldValue, this._currentPageName);
                        if (this.PropertyChangeNotificationTarget != null)
                        {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("CurrentPageName"));
                        }
                    }
                }
            }
        }
        
        [AstXNameBindingAttribute("EnableMultiplePageItems", PropertyRole.Normal, SchemaType.Attribute, false)]
        [DisplayName(@"Enable Multiple Page Items")]
        [Browsable(true)]
        public global::System.Boolean EnableMultiplePageItems
        {
            get { return this._enableMultiplePageItems; }
            set
            {
                // Same read-only gate as CurrentPageName: without the override, a read-only node
                // keeps its value.
                if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    this._countSetEnableMultiplePageItems++;

                    // In this case, just short circuit the event infrastructure and set the value of backing variable directly
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        // Bypasses the explicit-set flag and all notifications, so this value
                        // reaches the XML only if the flag was already true.
                        _enableMultiplePageItems = value;
                        return;
                    }
                    
                    // Assigning the current value is a no-op, so the flag stays false when true or
                    // false is assigned to a field that already holds it.
                    if (this._enableMultiplePageItems != value)
                    {
                        global::System.Boolean oldValue = this._enableMultiplePageItems;
                        this._enableMultiplePageItems = value;    
                        this._isEnableMultiplePageItemsExplicitlySet = true;
                        this.VulcanOnPropertyChanged("EnableMultiplePageItems", oldValue, this._enableMultiplePageItems);
                        if (this.PropertyChangeNotificationTarget != null)
                        {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("EnableMultiplePageItems"));
                        }
                    }
                }
            }
        }
        
        [AstXNameBindingAttribute("DimensionType", PropertyRole.Normal, SchemaType.Attribute, false)]
        [DisplayName(@"Dimension Type")]
        [Browsable(true)]
        public global::Ixvatro.Vivid.Model.DimensionCacheType DimensionType
        {
            get { return this._dimensionType; }
            set
            {
                // Writes are ignored on a read-only node unless the global override is on.
                if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    this._countSetDimensionType++;

                    // In this case, just short circuit the event infrastructure and set the value of backing variable directly
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        // Stored without the explicit-set flag or notification, so
                        // DimensionType_EmitSingletonXml will not write it on its own.
                        _dimensionType = value;
                        return;
                    }
                    
                    // Only a real enum change sets the flag and notifies; re-assigning the same
                    // member does nothing.
                    if (this._dimensionType != value)
                    {
                        global::Ixvatro.Vivid.Model.DimensionCacheType oldValue = this._dimensionType;
                        this._dimensionType = value;    
                        this._isDimensionTypeExplicitlySet = true;
                        this.VulcanOnPropertyChanged("DimensionType", oldValue, this._dimensionType);
                        if (this.PropertyChangeNotificationTarget != null)
                        {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("DimensionType"));
                        }
                    }
                }
            }
        }
        
        [AstXNameBindingAttribute("DimensionTypeCustom", PropertyRole.Normal, SchemaType.Attribute, false)]
        [DisplayName(@"Dimension Type Custom")]
        [Browsable(true)]
        public global::Ixvatro.Vivid.Model.DimensionCacheType DimensionTypeCustom
        {
            get { return this._dimensionTypeCustom; }
            set
            {
                // Same read-only gate as the other scalar properties.
                if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    this._countSetDimensionTypeCustom++;

                    // In this case, just short circuit the event infrastructure and set the value of backing variable directly
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        // Stored silently; the attribute is written later only if the explicit-set
                        // flag was already true.
                        _dimensionTypeCustom = value;
                        return;
                    }
                    
                    // Equal values cause no notification and leave the explicit-set flag as it
                    // was.
                    if (this._dimensionTypeCustom != value)
                    {
                        global::Ixvatro.Vivid.Model.DimensionCacheType oldValue = this._dimensionTypeCustom;
                        this._dimensionTypeCustom = value;    
                        this._isDimensionTypeCustomExplicitlySet = true;
                        this.VulcanOnPropertyChanged("DimensionTypeCustom", oldValue, this._dimensionTypeCustom);
                        if (this.PropertyChangeNotificationTarget != null)
                        {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("DimensionTypeCustom"));
                        }
                    }
                }
            }
        }
        
        // Notification of collection change.
        
        /// <summary>
        /// Hooks that NotifyCollectionPropertyChanged calls for its collection properties; a part
        /// of the class may implement them, and without one the calls do nothing.
        /// </summary>
        partial void _visibleItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e);

        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The collection was created with PropertyName "VisibleItems", so its change events
            // arrive here under that name and go to its own handler before the base class sees
            // them.
            if (propertyName == "VisibleItems")
                this._visibleItems_CollectionChanged(sender, e);

            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }
        
        // Copy member variables.
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            // The base class copies its own members first; the part below runs only when the
            // source is also a DimensionItemCache.
            base.CopyFrom(frameworkItem, unboundReferences); 

            DimensionItemCache typedFrameworkItem = frameworkItem as DimensionItemCache;
            if (typedFrameworkItem != null)
            {
                // Items are appended to whatever the list already holds rather than replacing it,
                // so copying into a non-empty instance keeps the old items ahead of the new ones.
                foreach (global::System.String item in typedFrameworkItem.VisibleItems)
                    this.VisibleItems.Add(item);
                // Each scalar goes through its public setter, so the read-only gate, explicit-set
                // flags and notifications all apply as for a user change.
                this.CurrentPageName = typedFrameworkItem.CurrentPageName;
                this.EnableMultiplePageItems = typedFrameworkItem.EnableMultiplePageItems;
                this.DimensionType = typedFrameworkItem.DimensionType;
                this.DimensionTypeCustom = typedFrameworkItem.DimensionTypeCustom;
            }
        }
        
        /// <summary>
        /// Unlike CopyFrom, the visible list is made equal to the source in place, and each scalar
        /// attribute already in this item's XML is annotated with this item before the new value is
        /// set.
        /// </summary>
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            
            DimensionItemCache typedFrameworkItem = frameworkItem as DimensionItemCache;
            if (typedFrameworkItem != null)
            {
                 // The list merge runs before the scalars; it reuses and overwrites existing
                 // entries instead of clearing the list.
                 this.VisibleItems_MergeCollectionProperty(typedFrameworkItem.VisibleItems, unboundReferences, mergeBoundXObjects);
    
                // The element may be unbound, so xElement can be null; then only the property
                // values are merged and no annotations are touched.
                XElement xElement = this.BoundXObject.XObject as XElement;
                XName xName = System.Xml.Linq.XName.Get("CurrentPageName"); 
                if(xElement != null)
                {
                    // XAttribute.Attribute returns null when the attribute is absent, which
                    // happens for any property that was never explicitly set and so never written.
                    XAttribute xAttribute = xElement.Attribute(xName); 

                    if (xAttribute != null)
                    {
                        // Any associated binding will be wrong on this item now.
                        // remove and then add back the current item for association.
                        xAttribute.RemoveAnnotations(typeof(IFrameworkItem));
                        // Replacing the IFrameworkItem annotation makes the attribute point at
                        // this item, so later lookups from the XML reach the merged item.
                        xAttribute.AddAnnotation(this);
                    }
                }
                // Goes through the setter, so an unchanged value raises nothing, while a changed
                // one sets the flag and notifies.
                this.CurrentPageName = typedFrameworkItem.CurrentPageName; 
                xName = System.Xml.Linq.XName.Get("EnableMultiplePageItems"); 
                if(xElement != null)
                {
                    XAttribute xAttribute = xElement.Attribute(xName); 

                    if (xAttribute != null)
                    {
                        // Any associated binding will be wrong on this item now.
                        // remove and then add back the current item for association.
                        xAttribute.RemoveAnnotations(typeof(IFrameworkItem));
                        xAttribute.AddAnnotation(this);
                    }
                }
                // Same pattern: rebind the attribute annotation first, then assign through the
                // setter.
                this.EnableMultiplePageItems = typedFrameworkItem.EnableMultiplePageItems; 
                xName = System.Xml.Linq.XName.Get("DimensionType"); 
                if(xElement != null)
                {
                    XAttribute xAttribute = xElement.Attribute(xName); 

                    if (xAttribute != null)
                    {
                        // Any associated binding will be wrong on this item now.
                        // remove and then add back the current item for association.
                        xAttribute.RemoveAnnotations(typeof(IFrameworkItem));
                        xAttribute.AddAnnotation(this);
                    }
                }
                // DimensionType is merged after its attribute is re-annotated, like the others.
                this.DimensionType = typedFrameworkItem.DimensionType; 
                xName = System.Xml.Linq.XName.Get("DimensionTypeCustom"); 
                if(xElement != null)
                {
                    XAttribute xAttribute = xElement.Attribute(xName); 

                    if (xAttribute != null)
                    {
                        // Any associated binding will be wrong on this item now.
                        // remove and then add back the current item for association.
                        xAttribute.RemoveAnnotations(typeof(IFrameworkItem));
                        xAttribute.AddAnnotation(this);
                    }
                }
                // The last scalar merge; the order of these four pairs has no dependency between
                // them.
                this.DimensionTypeCustom = typedFrameworkItem.DimensionTypeCustom; 
            }
        }

        // Merge a collection property.
        private void VisibleItems_MergeCollectionProperty(Ixvatro.Utility.Collections.VulcanCollection<global::System.String> sourceList, Ixvatro.Flow.FlowFramework.Engine.Binding.UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // With mergeBoundXObjects set, a framework helper merges the bound XML objects of the
            // two lists before their values are aligned.
            if (mergeBoundXObjects)
            {
                Ixvatro.Flow.FlowFramework.Engine.Utility.MergeBoundXObjects(sourceList, this.VisibleItems);
            }
    
            int sourceListCount = sourceList.Count;
            // Positive means the target must grow and negative means it must shrink; the loop
            // brings this to zero while copying values by position. For source [A,B,C] and target
            // [X]: difference 2, A is inserted at 0, B at 1, and X is then overwritten by C,
            // giving [A,B,C].
            int itemCountDifference = sourceListCount - this.VisibleItems.Count;            
            int currentIndex = 0;
            
            foreach (global::System.String item in sourceList)
            {                
                if (itemCountDifference != 0)
                {
                    if (itemCountDifference > 0)
                    {
                        this.VisibleItems.Insert(currentIndex, item);
                        itemCountDifference--;
                    }
                    else
                    {
                        // All surplus items are removed at the first position reached, so for
                        // source [A] and target [X,Y,Z] the difference of -2 removes X and Y,
                        // leaving [Z], which is then overwritten by A.
                        while (itemCountDifference < 0)
                        {
                            this.VisibleItems.RemoveAt(currentIndex);
                            itemCountDifference++;
                        }      
                    }
                }
                
                // Every position is overwritten even when the counts already match, so after the
                // loop the first sourceListCount entries equal the source in order.
                this.VisibleItems[currentIndex] = item;
                currentIndex++;
            }

            // Reached with a negative difference only when the source is empty and the loop never
            // ran: target [X,Y] loses both items at position 0.
            while (itemCountDifference < 0)
            {
                this.VisibleItems.RemoveAt(currentIndex);
                itemCountDifference++;
            }
        }

        // Called to emit the xml for a specified action.
        
        public override void EmitXmlForAction(AstEnginePropertyAction action, BimlFileManager bimlFileManager)
        {
            // The base class writes its own properties first; each check below handles one of this
            // class's properties and ignores the rest.
            base.EmitXmlForAction(action, bimlFileManager);
            if (action.PropertyName == "VisibleItems")
            {
                 // Only this collection's actions reach here, so the cast to the collection action
                 // type is expected to hold.
                 this.VisibleItems_EmitCollectionXml((AstEngineCollectionAction) action, bimlFileManager);
            }
            if (action.PropertyName == "CurrentPageName")
            {
                this.CurrentPageName_EmitSingletonXml();
            }
            if (action.PropertyName == "EnableMultiplePageItems")
            {
                this.EnableMultiplePageItems_EmitSingletonXml();
            }
            if (action.PropertyName == "DimensionType")
            {
                this.DimensionType_EmitSingletonXml();
            }
            if (action.PropertyName == "DimensionTypeCustom")
            {
                this.DimensionTypeCustom_EmitSingletonXml();
            }
        }
        
        /// <summary>
        /// Called to rewrite one property on demand; for VisibleItems the index names the single
        /// entry to rewrite in place.
        /// </summary>
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            if (propertyName == "VisibleItems")
            {
                // Replaces only the element at the given index, so that element must already exist
                // in the XML.
                this.VisibleItems_EmitCollectionReplaceXml(index);
            }
            if (propertyName == "CurrentPageName")
            {
                this.CurrentPageName_EmitSingletonXml();
            }
            if (propertyName == "EnableMultiplePageItems")
            {
                this.EnableMultiplePageItems_EmitSingletonXml();
            }
            if (propertyName == "DimensionType")
            {
                this.DimensionType_EmitSingletonXml();
            }
            if (propertyName == "DimensionTypeCustom")
            {
                this.DimensionTypeCustom_EmitSingletonXml();
            }
        }        

        /// <summary>
        /// Full rewrite: buildFromScratch true clears or creates the VisibleItems wrapper and adds
        /// every item from 0, then writes each scalar, each still subject to its explicit-set flag.
        /// </summary>
        public override void EmitAllXml(BimlFileManager bimlFileManager)
        {
            base.EmitAllXml(bimlFileManager);

            this.VisibleItems_EmitCollectionAddWithWrapperXml(0, this.VisibleItems.Count, bimlFileManager, true);

            this.CurrentPageName_EmitSingletonXml();
            this.EnableMultiplePageItems_EmitSingletonXml();
            this.DimensionType_EmitSingletonXml();
            this.DimensionTypeCustom_EmitSingletonXml();
        }
        
        /// <summary>
        /// Turns one recorded collection action into XML edits; the action types do not overlap, so
        /// at most one branch runs.
        /// </summary>
        private void VisibleItems_EmitCollectionXml(AstEngineCollectionAction action, BimlFileManager bimlFileManager)
        {
            if (action.ActionType == ActionType.AddRange)
            {
                // buildFromScratch false keeps the existing wrapper and its children; new elements
                // are added only for the NewItems range starting at NewStartingIndex.
                this.VisibleItems_EmitCollectionAddWithWrapperXml(action.NewStartingIndex, action.NewItems.Count, bimlFileManager, false);
            }

            if (action.ActionType == ActionType.RemoveRange)
            {
                // Each removed item is located at OldStartingIndex, because the later elements
                // shift down as each earlier one is removed.
                for (int i = 0; i < action.OldItems.Count; i++)
                {
                    VisibleItems_EmitCollectionRemoveXml(0, action);
                }

                // Once the list is empty, the wrapper element and its surrounding whitespace are
                // dropped too, so no empty VisibleItems wrapper remains.
                if (VisibleItems.Count == 0)
                {
                    RemoveCollectionXmlElement(this.VisibleItems);
                }
           }

           if (action.ActionType == ActionType.Clear)
           {
                // Clear drops the whole wrapper instead of removing items one by one.
                this.VisibleItems_EmitCollectionClearXml();
           }

           if (action.ActionType == ActionType.Move)
           {
                // Only the element order is changed; values are left as they are.
                this.VisibleItems_EmitCollectionMoveXml(action.OldStartingIndex, action.NewStartingIndex);
           }

           if (action.ActionType == ActionType.Replace)
           {
                // A replace rewrites the single element at NewStartingIndex from the current list
                // value.
                this.VisibleItems_EmitCollectionReplaceXml(action.NewStartingIndex);
           }
        }

        /// <summary>
        /// Builds one child element holding the string at index and places it in the XML relative
        /// to the element the helper returns for that index.
        /// </summary>
        private void VisibleItems_EmitCollectionAddXml(int index, BimlFileManager bimlFileManager)
        {
            XElement targetXElement = XmlEmitter.GetTargetCollectionXElement(this.VisibleItems, index);

            XName xName = System.Xml.Linq.XName.Get("VisibleItems", Ixvatro.Vivid.DataContracts.VividNamespace.AddInNamespace + "VividCubeModel.xsd");            
            XElement xElement = new XElement(xName);

            // A null entry is written as an empty string, so the element is always present even
            // when the item has no value.
            xElement.Value = this.VisibleItems == null ? null : this.VisibleItems[index] == null ? String.Empty : this.VisibleItems[index].ToString();

            // With no element to place against but a bound wrapper, the new element is appended as
            // the wrapper's last child, wrapped in indentation text.
            if (targetXElement == null && this.VisibleItems.BoundXObject.XObject != null)
            {
                XElement parentXElement = (XElement) this.VisibleItems.BoundXObject.XObject;
                bool usesTabSpacing = XmlEmitter.UsesTabSpacing(parentXElement);

                // A wrapper that already has children gets one extra tab or four spaces before the
                // new element; an empty wrapper gets the computed padding for one level deeper than
                // itself.
                XText leftText = parentXElement.Nodes().Count() > 0 ? (usesTabSpacing ? new XText("\t") : new XText("    "))
                    : XmlEmitter.GetLeftPadding(parentXElement, 1, true, usesTabSpacing);

                // Right-hand padding at the wrapper's own depth keeps the closing tag aligned
                // after the new child.
                XText rightText = XmlEmitter.GetLeftPadding(parentXElement, 0, true, usesTabSpacing);

                // If either padding cannot be computed, the element is added bare rather than with
                // one-sided whitespace.
                if (leftText != null && rightText != null)
                {
                    parentXElement.Add(leftText, xElement, rightText);
                }
                else
                {
                    parentXElement.Add(xElement);
                }
            }
            else if (targetXElement != null)
            {
                // Index 0 places the new element before the returned element; any other index
                // places it after that element.
                if (index == 0)
                {
                    targetXElement.AddBeforeSelf(xElement);
                }
                else
                {
                    XText padding = XmlEmitter.GetLeftPadding(targetXElement, 0, true);
                    if (padding != null)
                    {
                        targetXElement.AddAfterSelf(padding, xElement);
                    }
                    else
                    {
                        // With no padding available, a bare newline keeps the new element on its
                        // own line.
                        targetXElement.AddAfterSelf(new XText(Environment.NewLine), xElement);
                    }
                }
            }
        }  

        /// <summary>
        /// Adds count consecutive items starting at startingIndex, first creating the wrapper
        /// element when needed.
        /// </summary>
        private void VisibleItems_EmitCollectionAddWithWrapperXml(int startingIndex, int count, BimlFileManager bimlFileManager, bool buildFromScratch)
        {
            XElement newCollectionElement = null;

            // The wrapper is created only when the collection is unbound and the whole list is
            // being added at once (count equals Count and is above 0); an empty list creates no
            // wrapper.
            if ((this.VisibleItems.BoundXObject == null || this.VisibleItems.BoundXObject.XObject == null) && this.VisibleItems.Count == count && count > 0)
            {
                // Creating the collection element here leaves it detached; the block below
                // attaches it to this item's element.
                newCollectionElement = XmlEmitter.CreateCollectionXmlElement(this.VisibleItems, "VisibleItems", Ixvatro.Vivid.DataContracts.VividNamespace.AddInNamespace + "VividCubeModel.xsd");
            }
            else if (buildFromScratch && this.VisibleItems.BoundXObject != null && this.VisibleItems.BoundXObject.XObject != null)
            {
                ((XElement) this.VisibleItems.BoundXObject.XObject).RemoveAll();
            }

            if (newCollectionElement != null)
            {
                // This item's own element is the parent of the VisibleItems wrapper.
                XElement parentXElement = ((XElement) this.BoundXObject.XObject);
                bool usesTabSpacing = XmlEmitter.UsesTabSpacing(parentXElement);

                XText leftText = null;

                if (parentXElement.Nodes().Count() > 0)
                {
                    // Four spaces are used when the parent does not already use tabs, matching the
                    // file's indentation style.
                    leftText = usesTabSpacing ? new XText("\t") : new XText("    ");
                }
                else
                {
                    // An empty parent gets the computed padding for one level deeper than itself
                    // instead.
                    leftText = XmlEmitter.GetLeftPadding(parentXElement, 1, true, usesTabSpacing);
                }

                XText rightText = XmlEmitter.GetLeftPadding(parentXElement, 0, true, usesTabSpacing);

                if (leftText != null && rightText != null)
                {
                    parentXElement.Add(leftText, newCollectionElement, rightText);
                }
                else
                {
                    parentXElement.Add(newCollectionElement);
                }
            }

            // Items are emitted one by one in ascending order, so each new element lands after the
            // previous one. For EmitAllXml with three items and a bound wrapper: the wrapper is
            // emptied, then indexes 0, 1 and 2 are added.
            for (int i = 0; i < count; i++)
            {
                VisibleItems_EmitCollectionAddXml(startingIndex + i, bimlFileManager);
            }
        }
        
        /// <summary>
        /// Removes the element for one item of a removed range together with the whitespace before
        /// it.
        /// </summary>
        private void VisibleItems_EmitCollectionRemoveXml(int index, AstEngineCollectionAction action)
        {
            XElement targetXElement = XmlEmitter.GetTargetCollectionXElement(this.VisibleItems, action.OldStartingIndex + index, true);

            // Removing a range will group all the ranges together and just remove the first one
            if (targetXElement != null)
            {
                // Traverse backwards and remove all intermediate white space.
                XText existingPaddingXText = targetXElement.PreviousNode as XText;
                // Only text nodes that are whitespace-only are taken away, so indentation before
                // the removed element does not leave blank lines behind.
                while (existingPaddingXText != null && existingPaddingXText.ToString().Trim().Length == 0)
                {
                    XText previousPaddingXText = existingPaddingXText.PreviousNode as XText;
                    existingPaddingXText.Remove();
                    existingPaddingXText = previousPaddingXText;
                }

                // If the helper finds no element for this index, nothing is removed.
                targetXElement.Remove();
            }
        }
        
        private void VisibleItems_EmitCollectionClearXml()
        {
            // Only acts when the wrapper is bound and still attached to a parent.
            if (this.VisibleItems.BoundXObject != null && this.VisibleItems.BoundXObject.XObject != null && this.VisibleItems.BoundXObject.XObject.Parent != null)
            {
                ((XElement) this.VisibleItems.BoundXObject.XObject).Remove();
                // Unbinding the collection makes the next add build a fresh wrapper, since
                // AddWithWrapper creates one only for an unbound collection.
                this.VisibleItems.BoundXObject = null;
            }
        }
        
        private void VisibleItems_EmitCollectionMoveXml(int oldIndex, int newIndex)
        {
            // With zero or one item, or the same index, there is nothing to reorder.
            if (this.VisibleItems.Count > 1 && oldIndex != newIndex)
            {
                XElement targetXElement = XmlEmitter.GetTargetCollectionXElement(this.VisibleItems, oldIndex, true);
                // The element is detached first, so the indexes used below are looked up against
                // the XML without it.
                targetXElement.Remove();

                // A move to the last position goes after the element at newIndex - 1, because
                // there is no element at newIndex to insert before.
                if (newIndex == this.VisibleItems.Count - 1)
                {
                    XElement moveToXElement = XmlEmitter.GetTargetCollectionXElement(this.VisibleItems, newIndex - 1, true);
                    moveToXElement.AddAfterSelf(targetXElement);
                }
                else
                {
                    // Any other target position puts the element directly before the one now at
                    // newIndex.
                    XElement moveToXElement = XmlEmitter.GetTargetCollectionXElement(this.VisibleItems, newIndex, true);
                    moveToXElement.AddBeforeSelf(targetXElement);
                }
            }
        }
        
        /// <summary>
        /// Rebuilds the element at index from the current list value and swaps it in; a null entry
        /// becomes an empty string, like in the add path.
        /// </summary>
        private void VisibleItems_EmitCollectionReplaceXml(int index)
        {
           XElement targetXElement = XmlEmitter.GetTargetCollectionXElement(this.VisibleItems, index, true);
           XName xName = System.Xml.Linq.XName.Get("VisibleItems", Ixvatro.Vivid.DataContracts.VividNamespace.AddInNamespace + "VividCubeModel.xsd");            
           XElement xElement = new XElement(xName);
           xElement.Value = this.VisibleItems == null ? null : this.VisibleItems[index] == null ? String.Empty : this.VisibleItems[index].ToString();
           targetXElement.ReplaceWith(xElement);
        }
        
        private void CurrentPageName_EmitSingletonXml()
        {
            // Unbound items have no element, so all scalar writers do nothing then.
            XElement parentXElement = this.BoundXObject.XObject as XElement;

            if (parentXElement != null)
            {
                // A null page name removes the attribute, so clearing the value clears it in the
                // XML as well.
                if (this.CurrentPageName == null)
                {
                    XAttribute xAttribute = parentXElement.Attribute(XName.Get("CurrentPageName"));
                    if (xAttribute != null)
                    {
                        xAttribute.Remove();
                    }
                }
                else
                {
                    XName xName = System.Xml.Linq.XName.Get("CurrentPageName");
                    // A non-null value is written only after an explicit change through the
                    // setter; values stored by other paths stay out of the XML.
                    if (this._isCurrentPageNameExplicitlySet)
                    {
                        parentXElement.SetAttributeValue(xName, this.CurrentPageName == null ? String.Empty : this.CurrentPageName.ToString());
                    }
                }
            }
        }
        
        /// <summary>
        /// Writes the flag when it has been explicitly set; there is no branch that removes the
        /// attribute.
        /// </summary>
        private void EnableMultiplePageItems_EmitSingletonXml()
        {
            XElement parentXElement = this.BoundXObject.XObject as XElement;

            if (parentXElement != null)
            {
                XName xName = System.Xml.Linq.XName.Get("EnableMultiplePageItems");
                if (this._isEnableMultiplePageItemsExplicitlySet)
                {
                    // Boolean.ToString gives "True" or "False"; lowering it gives the
                    // "true"/"false" spelling used for XML boolean attributes.
                    parentXElement.SetAttributeValue(xName, this.EnableMultiplePageItems.ToString().ToLowerInvariant());
                }
            }
        }
        
        private void DimensionType_EmitSingletonXml()
        {
            XElement parentXElement = this.BoundXObject.XObject as XElement;

            if (parentXElement != null)
            {
                XName xName = System.Xml.Linq.XName.Get("DimensionType");
                if (this._isDimensionTypeExplicitlySet)
                {
                    // The enum is stored by its member name, not its number.
                    parentXElement.SetAttributeValue(xName, this.DimensionType.ToString());
                }
            }
        }
        
        private void DimensionTypeCustom_EmitSingletonXml()
        {
            XElement parentXElement = this.BoundXObject.XObject as XElement;

            if (parentXElement != null)
            {
                XName xName = System.Xml.Linq.XName.Get("DimensionTypeCustom");
                if (this._isDimensionTypeCustomExplicitlySet)
                {
                    // Stored by enum member name, the same as DimensionType.
                    parentXElement.SetAttributeValue(xName, this.DimensionTypeCustom.ToString());
                }
            }
        }
        
        /// <summary>
        /// Removes the collection's bound element and every text node right before it, then unbinds
        /// the collection so it can be rebuilt later.
        /// </summary>
        private void RemoveCollectionXmlElement(IXObjectMappingProvider collection)
        {
            if (collection.BoundXObject != null)
            {
                XElement targetXElement = collection.BoundXObject.XObject as XElement;
                if (targetXElement != null)
                {
                    XText p;
                    // p is read before p2 is removed, so the walk keeps its place among the
                    // siblings while deleting; every preceding text node goes, not only
                    // whitespace.
                    for (XText p2 = targetXElement.PreviousNode as XText; p2 != null; p2 = p)
                    {
                        p = (p2.PreviousNode as XText);
                        p2.Remove();
                    }

                    targetXElement.Remove();
                    collection.BoundXObject = null;
                }
            }

            // If this item's element has no child elements left, its leftover whitespace nodes are
            // removed too, so it can be written as an empty element.
            XElement parentXElement = this.BoundXObject.XObject as XElement;
            if (parentXElement != null && !parentXElement.HasElements)
            {
                parentXElement.RemoveNodes();
            }
        }
        
        /// <summary>
        /// Both constructors call this, so VisibleItems is never null on a constructed instance;
        /// the settings route the collection's changes back to this item under the name
        /// "VisibleItems".
        /// </summary>
        private void InitializeAstNode()
        {
            this._visibleItems = new VulcanCollection<global::System.String>() { ParentItem = this, PropertyChangeNotificationTarget = this, PropertyName = "VisibleItems"};
        }
        
        /// <summary>
        /// Adds no checks of its own; only the base class rules apply.
        /// </summary>
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
        }
        
        /// <summary>
        /// Contributes no child nodes beyond those of the base class; VisibleItems holds plain
        /// strings, not framework items.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> astNodes = new VulcanCollection<IFrameworkItem>();
            astNodes.AddRange(base.DefinedAstNodes()); 
        
            
            return astNodes;
        }

        /// <summary>
        /// Chooses the XML element name from the property this item is bound under in its parent. A
        /// child of a TableLayout bound as "ColumnLayout" becomes ColumnLayout; a null property
        /// name matches the first condition and yields RowLayout.
        /// </summary>
        public override XName GetXObjectName()
        {
            if (this.ParentItem is TableLayout && this.BoundXObject.PropertyName == "RowLayout" || this.BoundXObject.PropertyName == null)
            {
                XName xName = System.Xml.Linq.XName.Get("RowLayout", Ixvatro.Vivid.DataContracts.VividNamespace.AddInNamespace + "VividCubeModel.xsd");
                return xName;
            }
            else if (this.ParentItem is TableLayout && this.BoundXObject.PropertyName == "ColumnLayout" || this.BoundXObject.PropertyName == null)
            {
                XName xName = System.Xml.Linq.XName.Get("ColumnLayout", Ixvatro.Vivid.DataContracts.VividNamespace.AddInNamespace + "VividCubeModel.xsd");
                return xName;
            }
            else if (this.ParentItem is TableLayout && this.BoundXObject.PropertyName == "FilterLayout" || this.BoundXObject.PropertyName == null)
            {
                XName xName = System.Xml.Linq.XName.Get("FilterLayout", Ixvatro.Vivid.DataContracts.VividNamespace.AddInNamespace + "VividCubeModel.xsd");
                return xName;
            }
            else if (this.ParentItem is TableLayout && this.BoundXObject.PropertyName == "SlicerLayout" || this.BoundXObject.PropertyName == null)
            {
                XName xName = System.Xml.Linq.XName.Get("SlicerLayout", Ixvatro.Vivid.DataContracts.VividNamespace.AddInNamespace + "VividCubeModel.xsd");
                return xName;
            }
            // Any other parent or property name falls back to the base class element name.
            return base.GetXObjectName();
        }

        /// <summary>
        /// Name binding for this item is limited to its own scope boundary.
        /// </summary>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            return new List<IScopeBoundary>() { this.ScopeBoundary };
        }

        /// <summary>
        /// All duplicate overloads lead to the last one, using the current parent and a fresh
        /// mapping when these are not supplied.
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
        /// The symbol table first fills duplicateMapping with a target for this item and its
        /// definitions; DuplicateInto then copies the state, so this item must have an entry after
        /// the first call or the lookup throws.
        /// </summary>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            Ixvatro.Flow.FlowFramework.Engine.Binding.SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            this.DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }
        
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);

            // Throws ArgumentException for a null target or a target that is not a
            // DimensionItemCache; the base class copy has already run by then.
            if (targetItem == null || !(typeof(DimensionItemCache).IsAssignableFrom(targetItem.GetType())))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            DimensionItemCache typedFrameworkItem = (DimensionItemCache) targetItem;    
            // Visible items are appended to the target's list, and the scalars go through the
            // target's setters, so its explicit-set flags follow real changes.
            foreach (global::System.String item in this.VisibleItems)
                typedFrameworkItem.VisibleItems.Add(item);
            typedFrameworkItem.CurrentPageName = this.CurrentPageName;
            typedFrameworkItem.EnableMultiplePageItems = this.EnableMultiplePageItems;
            typedFrameworkItem.DimensionType = this.DimensionType;
            typedFrameworkItem.DimensionTypeCustom = this.DimensionTypeCustom;
        }        

        /// <summary>
        /// Creates an empty instance under the given parent that keeps this item's bound property
        /// name, so GetXObjectName gives the husk the same element name.
        /// </summary>
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new DimensionItemCache(parentItem) { BoundXObject = { PropertyName = this.BoundXObject.PropertyName } };
        }
        

        
        
        /// <summary>
        /// Protected base constructor for derived types and the data constructors below; it only
        /// sets up the VisibleItems collection.
        /// </summary>
        protected DimensionItemCache() : base()
        {
            this.InitializeAstNode();
        }

        /// <summary>
        /// Builds an item from a row of dimension schema data; only the unique name column is read,
        /// and a null row leaves Name unset.
        /// </summary>
        public DimensionItemCache(DataRow row) : this()
        {
            if (row != null)
            {
                this.Name = row["DIMENSION_UNIQUE_NAME"].ToString();
            }
        }

        /// <summary>
        /// Copies name, caption and visible items from a slicer; the items go through Add, so the
        /// collection's change handling sees each one.
        /// </summary>
        public DimensionItemCache(Ixvatro.Vivid.PresentationEngine.Slicer slicer) : this()
        {
            this.Name = slicer.Name;
            this.Caption = slicer.Caption;

            foreach (var item in slicer.VisibleItemsList)
			{
                this.VisibleItems.Add(item);
			}
        }
        
        /// <summary>
        /// Parented constructor used by DuplicateHusk and the framework; it also sets up the
        /// collection.
        /// </summary>
        public DimensionItemCache(IFrameworkItem parentItem) : base(parentItem)
        {
            this.InitializeAstNode();
        }

        public string ParentDimensionName
        {
            get
            {
                // Goes up the parent chain to the first DimensionCache; with none, the property is
                // null.
                var parentDimension = this.FirstParent<DimensionCache>();

                if (parentDimension == null)
                {
                    return null;
                }

                // parentDimension name is like [Product], drop the brackets
                if (parentDimension.Name.Length - 2 < 0)
                {
                    // A name shorter than two characters cannot hold both brackets and yields
                    // null; a two-character name such as "[]" yields an empty string.
                    return null;
                }

                // Drops the first and last character: "[Product]" has length 9, so Substring(1, 7)
                // gives "Product".
                return parentDimension.Name.Substring(1, parentDimension.Name.Length - 2);
            }
        }

        public virtual bool AllItemsVisible
        {
            get
            {
                // An empty list counts as all members visible, so clearing VisibleItems means no
                // filter.
                return this.VisibleItems.Count == 0;
            }
        }

        public virtual bool IsLargeHierarchy
        {
            // Derived types can override this; the base returns false.
            get { return false; }
        }
        
        /// <summary>
        /// After the base merge, looks up the item with the same name in the updated cube and takes
        /// only its DimensionType; visible items and page settings stay as they are.
        /// </summary>
        public override void MergeCubes(CubeCache updatedCube)
        {
            base.MergeCubes(updatedCube);

            if (updatedCube == null)
            {
                return;
            }

            // The symbol table is keyed by type and name; a name missing there gives null, and
            // DimensionType stays as it is.
            DimensionItemCache updatedDimension = updatedCube.SymbolTable[typeof(DimensionItemCache), this.Name] as DimensionItemCache;
            if (updatedDimension != null)
            {
                DimensionType = updatedDimension.DimensionType;
            }
        }

        // Use the visible name to check against an axis field ... 
        public override Ixvatro.ReportInterface.PivotField GetPivotField()
        {

            // For a hierarchy, matching also tries the hierarchy's levels; for other items me
            // stays null and only the cube field name is compared.
            HierarchyCache me = this as HierarchyCache;

            // Every link in the chain to the Excel pivot table is checked, so an item not yet
            // attached to a pivot table gets null instead of an exception.
            if (Cube != null && Cube.PivotTableManager != null && Cube.PivotTableManager.PivotTableExcel != null && Cube.PivotTableManager.PivotTableExcel.GetRowFields != null)
            {
                foreach (Ixvatro.ReportInterface.PivotField item in Cube.PivotTableManager.PivotTableExcel.GetRowFields)
                {
                    if (item != null)
                    {
                        // A direct name match wins first; otherwise the field's cube field name is
                        // compared for plain items, or the field's name is tried as a level of
                        // this hierarchy.
                        if (item.Name == this.Name)
                        {
                            return item;
                        }
                        else if (me == null)
                        {
                            if (item.CubeField.Name == this.Name)
                            {
                                return item;
                            }
                        }
                        else // do a more aggressive search for this name
                        {
                            // For a hierarchy, any row field whose name resolves to one of its
                            // levels counts as a match, and the first such field is returned.
                            LevelCache levelCache = me.GetLevelCache(item.Name);
                            if (levelCache != null)
                            {
                                return item;
                            }
                        }
                    }
                }
            }

            // Column fields are searched only after no row field matched; page and data fields are
            // not searched, so a dimension used only as a filter gives null.
            if (Cube != null && Cube.PivotTableManager != null && Cube.PivotTableManager.PivotTableExcel != null && Cube.PivotTableManager.PivotTableExcel.GetColumnFields != null)
            {
                foreach (Ixvatro.ReportInterface.PivotField item in Cube.PivotTableManager.PivotTableExcel.GetColumnFields)
                {
                    if (item != null)
                    {
                        if (item.Name == this.Name)
                        {
                            return item;
                        }
                        else if (me == null)
                        {
                            if (item.CubeField.Name == this.Name)
                            {
                                return item;
                            }
                        }
                        else // do a more aggressive search for this name
                        {
                            // Same level-based match as for row fields.
                            LevelCache levelCache = me.GetLevelCache(item.Name);
                            if (levelCache != null)
                            {
                                return item;
                            }
                        }
                    }
                }
            }

            return null;
        }
        
        /// <summary>
        /// Appends this item's visible items to the target and copies the page settings; the
        /// dimension types are not copied, and the target's existing items stay ahead of the new
        /// ones.
        /// </summary>
        public virtual void CopyMyVisibleItems(ref DimensionItemCache target)
        {
            foreach (var item in this.VisibleItems)
            {
                target.VisibleItems.Add(item);
            }

            // Both values go through the target's setters, so its explicit-set flags and
            // notifications apply.
            target.EnableMultiplePageItems = this.EnableMultiplePageItems;
            target.CurrentPageName = this.CurrentPageName;
        }
    }
}
