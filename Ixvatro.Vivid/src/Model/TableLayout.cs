/*
 * Holds a saved pivot layout as a node in an XML-backed model tree: five ordered field regions, a
 * full field list and a Name attribute. A layout is filled in one of three ways: from a live
 * PivotTableManager, by copying or merging a partial node of the same type, or by duplication
 * through a source-to-duplicate mapping. Every later edit to a collection or to Name is mirrored
 * into the bound XML element. The engine reports actions, and EmitXmlForAction and
 * EmitXmlForProperty route them by property-name string to per-collection emit methods, while
 * EmitAllXml rebuilds the whole element in a fixed order. The PropertyName strings given to the
 * collections in InitializeAstNode are the keys this routing depends on.
 */
namespace Ixvatro.Vivid.Model
{
    using System;
    using System.Xml.Linq;
    using System.Linq;
    using System.ComponentModel;
    using System.Windows.Markup;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Reflection;
    using System.Windows;
    using Ixvatro.Flow.FlowFramework;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Flow.FlowFramework.Engine;
    using Ixvatro.Flow.FlowFramework.Markup;
    using Ixvatro.Flow.FlowFramework.Engine.Actions;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Utility;
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.Collections;
    using Ixvatro.Utility.Xml;
    using Ixvatro.Utility.EventListener;
    using Ixvatro.Flow.FlowFramework.Validation;
    using Ixvatro.Vivid.PresentationEngine;
    using Ixvatro.Vivid.ViewModel;

    [AstSchemaTypeBinding("", "http://schemas.ixvatro.com/VividCubeModel.xsd")]
    public partial class TableLayout : AstNode, IReferenceableItem, INamedItem
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TableLayout" /> class.
        /// </summary>
        /// <param name="parentItem">The parent item of the <see cref="TableLayout" />.</param>
        public TableLayout(IFrameworkItem parentItem) : base(parentItem)
        {
            // Creates the six collections, the References set and the SymbolTable. Every other
            // member assumes these exist, so this must run before anything reads RowLayout or the
            // other regions; the pivot-table constructor gets this by chaining to this one.
            InitializeAstNode();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TableLayout" /> class from the current layout of a pivot table.
        /// </summary>
        /// <param name="pivotTableManager">The <see cref="PivotTableManager" /> whose current layout is copied.</param>
        public TableLayout(PivotTableManager pivotTableManager) : this((IFrameworkItem)null)
        {
            // The chained call with a null parent has already created the empty collections that
            // the calls below fill. Each region is copied in the order of its Items list, so the
            // first entry of a pivot region becomes index 0 of the matching collection.
            PivotTableLayout layout = pivotTableManager.CurrentLayout;
            // Row, column and filter regions hold dimension view models. Each contributes the
            // result of Duplicate on its DimensionItemCache, not the view model's own cache
            // object. The DimensionItemCacheViewModel overload is chosen here by the argument
            // types.
            PopulateLayout(layout.RowsRegion.Items, RowLayout);
            PopulateLayout(layout.ColumnsRegion.Items, ColumnLayout);
            PopulateLayout(layout.FiltersRegion.Items, FilterLayout);
            // Slicers are read from the Slicers list rather than from Items. PopulateSlicerLayout
            // builds new caches from them instead of duplicating existing caches, so slicers
            // follow a different path from the other four regions.
            PopulateSlicerLayout(layout.SlicersRegion.Slicers, SlicerLayout);
            // The measures region goes through the MeasureCacheViewModel overload and fills
            // ValuesLayout with duplicated MeasureCache objects, in region order.
            PopulateLayout(layout.MeasuresRegion.Items, ValuesLayout);
        }

        /// <summary>
        /// Appends one new DimensionItemCache per slicer, in the slicer list's order. An empty list
        /// leaves the destination unchanged.
        /// </summary>
        private static void PopulateSlicerLayout(IEnumerable<Slicer> slicers, Collection<DimensionItemCache> destRegion)
        {
            foreach (var slicer in slicers)
            {
                // Runs on the slicer before the cache constructor reads it, so whatever it
                // computes is already in place when the cache is built from the slicer.
                slicer.ComputeVisibleItems();
                destRegion.Add(new DimensionItemCache(slicer));
            }
        }

        /// <summary>
        /// Appends a duplicate of each view model's cache to the destination, keeping source order.
        /// Nothing already in the destination is removed, so calling it twice would list each field
        /// twice.
        /// </summary>
        private static void PopulateLayout(IEnumerable<DimensionItemCacheViewModel> sourceRegion, Collection<DimensionItemCache> destRegion)
        {
            foreach (var item in sourceRegion)
            {
                // The duplicate is stored, not the cache object held by the view model.
                destRegion.Add(item.DimensionItemCache.Duplicate() as DimensionItemCache);
            }
        }

        /// <summary>
        /// Overload for the values region. It has the same loop, but reads
        /// MeasureCacheViewModel.MeasureCache and fills a MeasureCache collection; overload
        /// resolution on the argument types picks it in the constructor.
        /// </summary>
        private static void PopulateLayout(IEnumerable<MeasureCacheViewModel> sourceRegion, Collection<MeasureCache> destRegion)
        {
            foreach (var item in sourceRegion)
            {
                destRegion.Add(item.MeasureCache.Duplicate() as MeasureCache);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The six collection fields are assigned once, in InitializeAstNode, and are exposed only
        /// through getters. Callers can change their contents but never replace them.
        /// IsRootCollection depends on this, because it compares references, and
        /// NotifyCollectionPropertyChanged depends on the PropertyName each one is given.
        /// </summary>
        private VulcanCollection<DimensionItemCache> _rowLayout = null;
        private VulcanCollection<DimensionItemCache> _columnLayout = null;
        private VulcanCollection<DimensionItemCache> _filterLayout = null;
        private VulcanCollection<DimensionItemCache> _slicerLayout = null;
        private VulcanCollection<MeasureCache> _valuesLayout = null;
        /// <summary>
        /// Backing field for Name. Only the Name setter writes it, and that setter also decides
        /// whether the attribute will be emitted.
        /// </summary>
        private string _name;
        /// <summary>
        /// Becomes true only when the setter stores a different name with change events enabled.
        /// Name_EmitSingletonXml writes a non-null name only when this is true, so a name stored
        /// while events are disabled is kept in memory but not written into the XML.
        /// </summary>
        private bool _isNameExplicitlySet = false;
        private int _countSetName = 0;
        /// <summary>
        /// Element type is CubeItemCache, unlike the region collections. In every copy, merge, emit
        /// and duplicate sequence below, AllFields is handled after Name.
        /// </summary>
        private VulcanCollection<CubeItemCache> _allFields = null;

        /// <summary>
        /// Gets the items of this <see cref="TableLayout" />.
        /// </summary>
        public VulcanCollection<IFrameworkItem> Items { get; private set; }

        /// <summary>
        /// Gets or sets the <see cref="RowLayout" /> associated with this <see cref="TableLayout" />.
        /// </summary>
        /// <value>The <see cref="RowLayout" /> for this <see cref="TableLayout" />.</value>
        [DisplayName("Row Layout")]
        [AstXNameBinding("RowLayout", PropertyRole.PropertyValue, SchemaType.Element, true)]
        [Browsable(true)]
        public VulcanCollection<DimensionItemCache> RowLayout
        {
            get
            {
                // The AstXNameBinding above maps this collection to child elements named RowLayout
                // in the model namespace. RowLayout_EmitCollectionAddXml gives each emitted row
                // element that same name.
                return _rowLayout;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="ColumnLayout" /> associated with this <see cref="TableLayout" />.
        /// </summary>
        /// <value>The <see cref="ColumnLayout" /> for this <see cref="TableLayout" />.</value>
        [DisplayName("Column Layout")]
        [AstXNameBinding("ColumnLayout", PropertyRole.PropertyValue, SchemaType.Element, true)]
        [Browsable(true)]
        public VulcanCollection<DimensionItemCache> ColumnLayout
        {
            get
            {
                // Returns the field itself, never a copy. The collection's PropertyName is
                // ColumnLayout, and that string is what routes its change notices and engine
                // actions back to the ColumnLayout handlers.
                return _columnLayout;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="FilterLayout" /> associated with this <see cref="TableLayout" />.
        /// </summary>
        /// <value>The <see cref="FilterLayout" /> for this <see cref="TableLayout" />.</value>
        [AstXNameBinding("FilterLayout", PropertyRole.PropertyValue, SchemaType.Element, true)]
        [DisplayName("Filter Layout")]
        [Browsable(true)]
        public VulcanCollection<DimensionItemCache> FilterLayout
        {
            get
            {
                // FilterLayout items share the DimensionItemCache element type with rows, columns
                // and slicers. Only the collection they sit in tells them apart, not their type.
                return _filterLayout;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="SlicerLayout" /> associated with this <see cref="TableLayout" />.
        /// </summary>
        /// <value>The <see cref="SlicerLayout" /> for this <see cref="TableLayout" />.</value>
        [DisplayName("Slicer Layout")]
        [AstXNameBinding("SlicerLayout", PropertyRole.PropertyValue, SchemaType.Element, true)]
        [Browsable(true)]
        public VulcanCollection<DimensionItemCache> SlicerLayout
        {
            get
            {
                // In a layout built from a pivot table, these items are new caches built from
                // slicers, not duplicates; merges and emits treat them like any other region.
                return _slicerLayout;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="ValuesLayout" /> associated with this <see cref="TableLayout" />.
        /// </summary>
        /// <value>The <see cref="ValuesLayout" /> for this <see cref="TableLayout" />.</value>
        [DisplayName("Values Layout")]
        [Browsable(true)]
        [AstXNameBinding("ValuesLayout", PropertyRole.PropertyValue, SchemaType.Element, true)]
        public VulcanCollection<MeasureCache> ValuesLayout
        {
            get
            {
                // Holds MeasureCache items. That is why its merge casts new instances to
                // MeasureCache and its constructor overload reads MeasureCacheViewModel.
                return _valuesLayout;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Name" /> associated with this <see cref="TableLayout" />.
        /// </summary>
        /// <value>The <see cref="Name" /> for this <see cref="TableLayout" />.</value>
        [AstXNameBinding("Name", PropertyRole.PropertyValue, SchemaType.Attribute, false)]
        [Browsable(true)]
        [DisplayName("Name")]
        public string Name
        {
            get
            {
                return _name;
            }
            
            set
            {
                // A write is accepted only while the node is editable or the global override is
                // on. Otherwise the assignment is dropped without an exception or event, and Name
                // keeps its old value.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetName++;
                    // With change infrastructure disabled, the value is stored directly. No events
                    // fire, the symbol table is not told, descendants are not notified, and the
                    // name is not marked as explicitly set.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        _name = value;
                        return;
                    }

                    var oldValue = _name;
                    // Assigning the current value changes nothing and raises no events, so
                    // repeating the same name is harmless.
                    if (_name != value)
                    {
                        // The scoped name is captured before the assignment, so the scoped-name
                        // change and the descendant notices can carry the earlier value.
                        var oldScopedName = ScopedName;
                        // NameChanging fires while _name still holds the old value. Handlers
                        // therefore observe the name before the change.
                        OnNameChanging(oldValue, value);
                        _name = value;
                        // From here on, Name_EmitSingletonXml writes the attribute whenever Name
                        // is not null.
                        _isNameExplicitlySet = true;
                        // The trailing segment of the scoped name is the name itself, so it is
                        // swapped for the new value while the ancestor part is kept.
                        if (string.IsNullOrEmpty(oldScopedName))
                        {
                            ScopedName = value;
                        }
                        else if (!string.IsNullOrEmpty(oldValue) && oldScopedName.EndsWith(oldValue, StringComparison.Ordinal))
                        {
                            ScopedName = oldScopedName.Substring(0, oldScopedName.Length - oldValue.Length) + value;
                        }
                        VulcanOnPropertyChanged("Name", oldValue, _name);
                        // Runs after the property notice. Through OnScopedNameChanged it also
                        // refreshes this node's entry in its provider's symbol table before
                        // raising ScopedNameChanged.
                        OnScopedNameChanged(oldScopedName, ScopedName);

                        // This is a runtime type test. Only a node that also implements
                        // IScopeBoundary pushes the change down to its defined descendants.
                        if (this is IScopeBoundary)
                        {
                            // Each referenceable descendant receives the old and current
                            // ScopedName and appends its own name to both. Descendants that are
                            // not IReferenceableItem are skipped.
                            foreach(var descendant in AllDefinedSuccessors())
                            {
                                var reference = descendant as IReferenceableItem;
                                if (reference != null)
                                {
                                    reference.NotifyScopeBoundaryScopedNameChanged(oldScopedName, ScopedName);
                                }
                            }
                        }

                        // NameChanged fires last, after descendants are updated, and is followed
                        // by the singleton notification when a change target is set.
                        OnNameChanged(oldValue, _name);
                        if (PropertyChangeNotificationTarget != null) PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Name"));
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="AllFields" /> associated with this <see cref="TableLayout" />.
        /// </summary>
        /// <value>The <see cref="AllFields" /> for this <see cref="TableLayout" />.</value>
        [Browsable(true)]
        [DisplayName("All Fields")]
        public VulcanCollection<CubeItemCache> AllFields
        {
            get
            {
                // Unlike the five region collections, AllFields has no AstXNameBinding attribute,
                // and its emit methods set no fixed element name for its children.
                return _allFields;
            }
        }

        /// <summary>
        /// The <see cref="ScopedName" /> of the <see cref="TableLayout" />, scoped with the names of all
        /// of the <see cref="TableLayout" /> ancestors.
        /// </summary>
        public string ScopedName { get; set;}
        #endregion

        #region Properties Support Methods

        /// <summary>
        /// Hooks that NotifyCollectionPropertyChanged calls for its collection properties; a part
        /// of the class may implement them, and without one the calls do nothing.
        /// </summary>
        partial void _rowLayout_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e);
        partial void _columnLayout_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e);
        partial void _filterLayout_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e);
        partial void _slicerLayout_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e);
        partial void _valuesLayout_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e);
        partial void _allFields_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e);

        /// <summary>
        /// Notifies the <see cref="TableLayout" /> of a collection valued property change.
        /// </summary>
        /// <param name="sender">The object reporting the collection valued property change.</param>
        /// <param name="propertyName">The name of the collection valued property that has changed.</param>
        /// <param name="e">Additional information about the collection valued property change.</param>
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Routes by the PropertyName string each collection was given in InitializeAstNode;
            // the two strings must stay identical for a handler to run. At most one branch
            // matches, and the base handler always runs afterwards, even for names that match
            // none.
            if (propertyName == "RowLayout") this._rowLayout_CollectionChanged(sender, e);
            if (propertyName == "ColumnLayout") this._columnLayout_CollectionChanged(sender, e);
            if (propertyName == "FilterLayout") this._filterLayout_CollectionChanged(sender, e);
            if (propertyName == "SlicerLayout") this._slicerLayout_CollectionChanged(sender, e);
            if (propertyName == "ValuesLayout") this._valuesLayout_CollectionChanged(sender, e);
            if (propertyName == "AllFields") this._allFields_CollectionChanged(sender, e);
            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Copies members from a partial <see cref="TableLayout" /> instance.
        /// </summary>
        /// <param name="frameworkItem">The partial <see cref="TableLayout" /> to copy members from.</param>
        /// <param name="unboundReferences">The unbound references from the original <see cref="TableLayout" />.</param>
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            // The base copy runs first. Members are then moved in only when the source really is a
            // TableLayout; a source of any other type contributes only what the base copy took.
            base.CopyFrom(frameworkItem, unboundReferences);

            var partial = frameworkItem as TableLayout;
            if (partial != null)
            {
                // The partial's own item objects, not duplicates, are reparented to this node and
                // appended after any items already here. Copying into a non-empty layout therefore
                // adds to it rather than replacing it.
                foreach (DimensionItemCache item in partial.RowLayout)
                {
                    item.ParentItem = this;
                    RowLayout.Add(item);
                }

                // Columns follow the same rule: each is reparented first and then appended, so its
                // ParentItem already points here when the collection's change notice fires.
                foreach (DimensionItemCache item in partial.ColumnLayout)
                {
                    item.ParentItem = this;
                    ColumnLayout.Add(item);
                }

                // Filter items are moved over in the partial's order and appended after existing
                // filters.
                foreach (DimensionItemCache item in partial.FilterLayout)
                {
                    item.ParentItem = this;
                    FilterLayout.Add(item);
                }

                // Slicer items are moved the same way. Nothing here removes them from the
                // partial's own collection.
                foreach (DimensionItemCache item in partial.SlicerLayout)
                {
                    item.ParentItem = this;
                    SlicerLayout.Add(item);
                }

                // Value items are moved with their MeasureCache type, using the same
                // reparent-then-append order.
                foreach (MeasureCache item in partial.ValuesLayout)
                {
                    item.ParentItem = this;
                    ValuesLayout.Add(item);
                }

                // Name is assigned through the setter, between the regions and AllFields. It is
                // therefore subject to the read-only check and raises the name events when it
                // differs.
                Name = partial.Name;

                // AllFields is copied last. This is the same position it takes in MergeFrom,
                // EmitAllXml and DuplicateInto.
                foreach (CubeItemCache item in partial.AllFields)
                {
                    item.ParentItem = this;
                    AllFields.Add(item);
                }


            }
        }

        /// <summary>
        /// Merges members from a partial <see cref="TableLayout" /> instance.
        /// </summary>
        /// <param name="frameworkItem">The partial <see cref="TableLayout" /> to merge members from.</param>
        /// <param name="unboundReferences">The unbound references from the original <see cref="TableLayout" />.</param>
        /// <param name="mergeBoundXObjects">Merge XObjects that have been bound directly to the partial item.</param>
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // Unlike CopyFrom, merging reconciles each collection in place by position and name.
            // Items already here are kept where possible, and items from other BimlFiles are left
            // untouched.
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);

            var partial = frameworkItem as TableLayout;
            if (partial != null)
            {
                // Each region is merged against the partial's BimlFile. Only items recorded as
                // coming from that file are inserted, removed or updated. The regions run in a
                // fixed order: rows, columns, filters, slicers, values.
                RowLayout_MergeCollectionProperty(partial.BimlFile, partial.RowLayout, unboundReferences, mergeBoundXObjects);
                ColumnLayout_MergeCollectionProperty(partial.BimlFile, partial.ColumnLayout, unboundReferences, mergeBoundXObjects);
                FilterLayout_MergeCollectionProperty(partial.BimlFile, partial.FilterLayout, unboundReferences, mergeBoundXObjects);
                SlicerLayout_MergeCollectionProperty(partial.BimlFile, partial.SlicerLayout, unboundReferences, mergeBoundXObjects);
                ValuesLayout_MergeCollectionProperty(partial.BimlFile, partial.ValuesLayout, unboundReferences, mergeBoundXObjects);
                // After the regions, an existing Name attribute on this node's element is
                // re-annotated so that it maps to this node. Nothing is added if the element or
                // the attribute is missing.
                var parentXElement = BoundXObject.XObject as XElement;
                var attrName = XName.Get("Name");
                if (parentXElement != null)
                {
                    var attribute = parentXElement.Attribute(attrName);
                    if(attribute != null)
                    {
                        // Every IFrameworkItem annotation is removed before this node is added, so
                        // the attribute ends up with exactly one framework item attached.
                        attribute.RemoveAnnotations(typeof(IFrameworkItem));
                        attribute.AddAnnotation(this);
                    }
                }

                // Name is taken from the partial through the setter, so a differing name raises
                // events and becomes explicitly set. AllFields is merged last, after the name.
                Name = partial.Name;
                AllFields_MergeCollectionProperty(partial.BimlFile, partial.AllFields, unboundReferences, mergeBoundXObjects);


            }
        }

        /// <summary>
        /// Merges a <see cref="RowLayout" /> collection property with this <see cref="TableLayout" />.
        /// </summary>
        /// <param name="bimlFile">The <see cref="BimlFile" /> from which the collection property comes from.</param>
        /// <param name="sourceList">The <see cref="RowLayout" /> to merge with this <see cref="TableLayout" />.</param>
        /// <param name="unboundReferences">The unbound references from the partial <see cref="TableLayout" />.</param>
        /// <param name="mergeBoundXObjects">A <see cref="bool" /> of whether or not to overwrite changes made directly to the XObject.</param>
        private void RowLayout_MergeCollectionProperty(BimlFile bimlFile, VulcanCollection<DimensionItemCache> sourceList, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // With mergeBoundXObjects set, the XML-level merge between the two lists runs before
            // any item here is added, removed or merged.
            if (mergeBoundXObjects) Utility.MergeBoundXObjects(sourceList, RowLayout);
            // insertCount is how many items from bimlFile must be added (positive) or removed
            // (negative). Example: three rows here from that file and two in the source give 2 − 3
            // = −1, so exactly one row will be removed.
            int insertCount = sourceList.Count - RowLayout.Count(item => item.BimlFile == bimlFile);
            // restorationIndex walks RowLayout in step with the source list. It stops only on
            // items whose BimlFile is the file being merged.
            int restorationIndex = 0;
            // Example, all items from one file: RowLayout [A, C] and source [A, B, C] give
            // insertCount 1. At i = 0, A matches and is kept. At i = 1, C is not B, so a new
            // instance of B's type is inserted at index 1 and insertCount drops to 0. At i = 2, C
            // is merged in place, giving [A, B, C].
            for (int i = 0; i < sourceList.Count; i++)
            {
                // Skips items contributed by other files. They keep their positions, and this
                // file's items are matched around them.
                for (; restorationIndex < RowLayout.Count && RowLayout[restorationIndex].BimlFile != bimlFile; restorationIndex++) ;
                // Once the counts agree, no more inserts or removals happen. Each remaining item
                // is then merged with the source item at its position, whatever its name.
                if (insertCount != 0)
                {
                    // A name match at the current position means the existing item stays and is
                    // only merged below.
                    if (restorationIndex < RowLayout.Count && RowLayout[restorationIndex].Name == sourceList[i].Name)
                    {
                    }
                    else if (insertCount > 0)
                    {
                        // A new, empty instance of the source item's type is created under this
                        // node for bimlFile and inserted. The MergeFrom further down then fills it
                        // from the source item.
                        RowLayout.Insert(restorationIndex, (DimensionItemCache)Utility.CreateFrameworkItemInstance(this, bimlFile, sourceList[i].GetType(), ForceDisableIncrementalChangeTracking));
                        insertCount--;
                    }
                    else
                    {
                        // Removes this file's items at the current position until one with the
                        // source's name appears or the surplus is used up. Example: RowLayout [A,
                        // B, C] and source [A, C] give −1. At i = 1, B is removed, insertCount
                        // becomes 0, and C is then merged, leaving [A, C].
                        while (insertCount < 0 && (restorationIndex >= RowLayout.Count || RowLayout[restorationIndex].Name != sourceList[i].Name))
                        {
                            RowLayout.RemoveAt(restorationIndex);
                            insertCount++;
                            // After each removal, the index moves past any items from other files,
                            // so the next name check again sees one of this file's items.
                            for (; restorationIndex < RowLayout.Count && RowLayout[restorationIndex].BimlFile != bimlFile; restorationIndex++) ;
                        }
                    }
                }

                // When the runtime types match, the existing object is kept and merged into.
                // Anything holding a reference to it still points at the live row.
                if (RowLayout[restorationIndex].GetType() == sourceList[i].GetType())
                {
                    RowLayout[restorationIndex].MergeFrom(sourceList[i], unboundReferences, mergeBoundXObjects);
                }
                else
                {
                    // When the types differ, the row is replaced at the same index by a new
                    // instance of the source's type, which is then merged from the source. The old
                    // row's references, taken before its removal, then point at the new row.
                    var oldItem = RowLayout[restorationIndex];
                    var oldReferences = new List<FrameworkItemReference>(oldItem.References);
                    RowLayout.RemoveAt(restorationIndex);
                    RowLayout.Insert(restorationIndex, (DimensionItemCache)Utility.CreateFrameworkItemInstance(this, bimlFile, sourceList[i].GetType(), ForceDisableIncrementalChangeTracking));
                    RowLayout[restorationIndex].MergeFrom(sourceList[i], unboundReferences, mergeBoundXObjects);

                    if (oldItem.Name == sourceList[i].Name)
                    {
                        foreach (var reference in oldReferences)
                        {
                            reference.RedirectReference(RowLayout[restorationIndex]);
                        }
                    }
                }

                // Moves past the item just merged, so the next source item is compared with the
                // following position.
                restorationIndex++;
            }

            // Any surplus left after the loop is removed from this file's items after the last
            // merged position. Example: RowLayout [A, B, C] and source [A] give −2. A is kept at i
            // = 0, then B and C are removed here.
            while (insertCount < 0)
            {
                for (; restorationIndex < RowLayout.Count && RowLayout[restorationIndex].BimlFile != bimlFile; restorationIndex++) ;
                RowLayout.RemoveAt(restorationIndex);
                insertCount++;
            }
        }

        /// <summary>
        /// Merges a <see cref="ColumnLayout" /> collection property with this <see cref="TableLayout" />.
        /// </summary>
        /// <param name="bimlFile">The <see cref="BimlFile" /> from which the collection property comes from.</param>
        /// <param name="sourceList">The <see cref="ColumnLayout" /> to merge with this <see cref="TableLayout" />.</param>
        /// <param name="unboundReferences">The unbound references from the partial <see cref="TableLayout" />.</param>
        /// <param name="mergeBoundXObjects">A <see cref="bool" /> of whether or not to overwrite changes made directly to the XObject.</param>
        private void ColumnLayout_MergeCollectionProperty(BimlFile bimlFile, VulcanCollection<DimensionItemCache> sourceList, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // ColumnLayout is reconciled with the same algorithm as rows: the count difference
            // first, then keep, insert or remove by name at each position, then merge or replace
            // by type.
            if (mergeBoundXObjects) Utility.MergeBoundXObjects(sourceList, ColumnLayout);
            // Example: ColumnLayout holds X from this file and Y from another file, and the source
            // is [X, Z]. Only X counts, so insertCount is 2 − 1 = 1.
            int insertCount = sourceList.Count - ColumnLayout.Count(item => item.BimlFile == bimlFile);
            int restorationIndex = 0;
            for (int i = 0; i < sourceList.Count; i++)
            {
                // Continuing the example: i = 0 keeps X at index 0. At i = 1, the skip moves past
                // Y to index 2, which equals Count. Because insertCount is 1, a new Z-type item is
                // inserted there, giving [X, Y, Z] with Y untouched.
                for (; restorationIndex < ColumnLayout.Count && ColumnLayout[restorationIndex].BimlFile != bimlFile; restorationIndex++) ;
                if (insertCount != 0)
                {
                    // The bounds check comes first because the skip can run past the last column,
                    // as in the example, where index 2 equals Count.
                    if (restorationIndex < ColumnLayout.Count && ColumnLayout[restorationIndex].Name == sourceList[i].Name)
                    {
                    }
                    else if (insertCount > 0)
                    {
                        ColumnLayout.Insert(restorationIndex, (DimensionItemCache)Utility.CreateFrameworkItemInstance(this, bimlFile, sourceList[i].GetType(), ForceDisableIncrementalChangeTracking));
                        insertCount--;
                    }
                    else
                    {
                        // When fewer columns are needed, mismatched ones at this position are
                        // dropped one at a time. The loop stops as soon as a name lines up or no
                        // surplus remains.
                        while (insertCount < 0 && (restorationIndex >= ColumnLayout.Count || ColumnLayout[restorationIndex].Name != sourceList[i].Name))
                        {
                            ColumnLayout.RemoveAt(restorationIndex);
                            insertCount++;
                            for (; restorationIndex < ColumnLayout.Count && ColumnLayout[restorationIndex].BimlFile != bimlFile; restorationIndex++) ;
                        }
                    }
                }

                // When the types match, the existing column object is merged into and survives as
                // the same object.
                if (ColumnLayout[restorationIndex].GetType() == sourceList[i].GetType())
                {
                    ColumnLayout[restorationIndex].MergeFrom(sourceList[i], unboundReferences, mergeBoundXObjects);
                }
                else
                {
                    // Removing and then inserting at the same index keeps the column's position
                    // while changing its element type.
                    var oldItem = ColumnLayout[restorationIndex];
                    var oldReferences = new List<FrameworkItemReference>(oldItem.References);
                    ColumnLayout.RemoveAt(restorationIndex);
                    ColumnLayout.Insert(restorationIndex, (DimensionItemCache)Utility.CreateFrameworkItemInstance(this, bimlFile, sourceList[i].GetType(), ForceDisableIncrementalChangeTracking));
                    ColumnLayout[restorationIndex].MergeFrom(sourceList[i], unboundReferences, mergeBoundXObjects);

                    if (oldItem.Name == sourceList[i].Name)
                    {
                        foreach (var reference in oldReferences)
                        {
                            reference.RedirectReference(ColumnLayout[restorationIndex]);
                        }
                    }
                }

                restorationIndex++;
            }

            // The trailing removals also skip other files' columns, so a column contributed
            // elsewhere is never deleted by this merge.
            while (insertCount < 0)
            {
                for (; restorationIndex < ColumnLayout.Count && ColumnLayout[restorationIndex].BimlFile != bimlFile; restorationIndex++) ;
                ColumnLayout.RemoveAt(restorationIndex);
                insertCount++;
            }
        }

        /// <summary>
        /// Merges a <see cref="FilterLayout" /> collection property with this <see cref="TableLayout" />.
        /// </summary>
        /// <param name="bimlFile">The <see cref="BimlFile" /> from which the collection property comes from.</param>
        /// <param name="sourceList">The <see cref="FilterLayout" /> to merge with this <see cref="TableLayout" />.</param>
        /// <param name="unboundReferences">The unbound references from the partial <see cref="TableLayout" />.</param>
        /// <param name="mergeBoundXObjects">A <see cref="bool" /> of whether or not to overwrite changes made directly to the XObject.</param>
        private void FilterLayout_MergeCollectionProperty(BimlFile bimlFile, VulcanCollection<DimensionItemCache> sourceList, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // FilterLayout goes through the same reconciliation. Items are identified by their
            // position among this file's filters, and by Name only while inserts or removals
            // remain.
            if (mergeBoundXObjects) Utility.MergeBoundXObjects(sourceList, FilterLayout);
            // Example: two filters from this file and an empty source give −2. The main loop never
            // runs, and the trailing loop removes both filters.
            int insertCount = sourceList.Count - FilterLayout.Count(item => item.BimlFile == bimlFile);
            int restorationIndex = 0;
            for (int i = 0; i < sourceList.Count; i++)
            {
                for (; restorationIndex < FilterLayout.Count && FilterLayout[restorationIndex].BimlFile != bimlFile; restorationIndex++) ;
                if (insertCount != 0)
                {
                    // A name match means the existing filter keeps its place and is merged rather
                    // than recreated.
                    if (restorationIndex < FilterLayout.Count && FilterLayout[restorationIndex].Name == sourceList[i].Name)
                    {
                    }
                    else if (insertCount > 0)
                    {
                        // The new filter item is created with the merged file as its BimlFile, so
                        // later merges from that file count it.
                        FilterLayout.Insert(restorationIndex, (DimensionItemCache)Utility.CreateFrameworkItemInstance(this, bimlFile, sourceList[i].GetType(), ForceDisableIncrementalChangeTracking));
                        insertCount--;
                    }
                    else
                    {
                        // Each removal raises insertCount by one, so at most the original surplus
                        // can be removed in this loop.
                        while (insertCount < 0 && (restorationIndex >= FilterLayout.Count || FilterLayout[restorationIndex].Name != sourceList[i].Name))
                        {
                            FilterLayout.RemoveAt(restorationIndex);
                            insertCount++;
                            for (; restorationIndex < FilterLayout.Count && FilterLayout[restorationIndex].BimlFile != bimlFile; restorationIndex++) ;
                        }
                    }
                }

                // When the types match, the filter is merged in place.
                if (FilterLayout[restorationIndex].GetType() == sourceList[i].GetType())
                {
                    FilterLayout[restorationIndex].MergeFrom(sourceList[i], unboundReferences, mergeBoundXObjects);
                }
                else
                {
                    // When the types differ, the filter is rebuilt as the source's type at the
                    // same index.
                    var oldItem = FilterLayout[restorationIndex];
                    var oldReferences = new List<FrameworkItemReference>(oldItem.References);
                    FilterLayout.RemoveAt(restorationIndex);
                    FilterLayout.Insert(restorationIndex, (DimensionItemCache)Utility.CreateFrameworkItemInstance(this, bimlFile, sourceList[i].GetType(), ForceDisableIncrementalChangeTracking));
                    FilterLayout[restorationIndex].MergeFrom(sourceList[i], unboundReferences, mergeBoundXObjects);

                    if (oldItem.Name == sourceList[i].Name)
                    {
                        foreach (var reference in oldReferences)
                        {
                            reference.RedirectReference(FilterLayout[restorationIndex]);
                        }
                    }
                }

                restorationIndex++;
            }

            // Filters from this file that are still surplus after the last source item are removed
            // here, in index order.
            while (insertCount < 0)
            {
                for (; restorationIndex < FilterLayout.Count && FilterLayout[restorationIndex].BimlFile != bimlFile; restorationIndex++) ;
                FilterLayout.RemoveAt(restorationIndex);
                insertCount++;
            }
        }

        /// <summary>
        /// Merges a <see cref="SlicerLayout" /> collection property with this <see cref="TableLayout" />.
        /// </summary>
        /// <param name="bimlFile">The <see cref="BimlFile" /> from which the collection property comes from.</param>
        /// <param name="sourceList">The <see cref="SlicerLayout" /> to merge with this <see cref="TableLayout" />.</param>
        /// <param name="unboundReferences">The unbound references from the partial <see cref="TableLayout" />.</param>
        /// <param name="mergeBoundXObjects">A <see cref="bool" /> of whether or not to overwrite changes made directly to the XObject.</param>
        private void SlicerLayout_MergeCollectionProperty(BimlFile bimlFile, VulcanCollection<DimensionItemCache> sourceList, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // SlicerLayout is merged like the other regions. Slicer caches share the
            // DimensionItemCache element type with rows, columns and filters.
            if (mergeBoundXObjects) Utility.MergeBoundXObjects(sourceList, SlicerLayout);
            // Example: source [S1, S2] and SlicerLayout [S2] from this file give 1. At i = 0, S2
            // is not S1, so a new item is inserted before it and merged from S1. At i = 1, S2 is
            // merged at index 1.
            int insertCount = sourceList.Count - SlicerLayout.Count(item => item.BimlFile == bimlFile);
            int restorationIndex = 0;
            for (int i = 0; i < sourceList.Count; i++)
            {
                for (; restorationIndex < SlicerLayout.Count && SlicerLayout[restorationIndex].BimlFile != bimlFile; restorationIndex++) ;
                if (insertCount != 0)
                {
                    // A matching name keeps the existing slicer item at this position.
                    if (restorationIndex < SlicerLayout.Count && SlicerLayout[restorationIndex].Name == sourceList[i].Name)
                    {
                    }
                    else if (insertCount > 0)
                    {
                        // A new slicer item is inserted at the current position, pushing the
                        // existing one one place later.
                        SlicerLayout.Insert(restorationIndex, (DimensionItemCache)Utility.CreateFrameworkItemInstance(this, bimlFile, sourceList[i].GetType(), ForceDisableIncrementalChangeTracking));
                        insertCount--;
                    }
                    else
                    {
                        // Surplus slicers are removed at this position until one whose name
                        // matches the source appears.
                        while (insertCount < 0 && (restorationIndex >= SlicerLayout.Count || SlicerLayout[restorationIndex].Name != sourceList[i].Name))
                        {
                            SlicerLayout.RemoveAt(restorationIndex);
                            insertCount++;
                            for (; restorationIndex < SlicerLayout.Count && SlicerLayout[restorationIndex].BimlFile != bimlFile; restorationIndex++) ;
                        }
                    }
                }

                // When the types match, the merge is done in place and the existing slicer object
                // is kept.
                if (SlicerLayout[restorationIndex].GetType() == sourceList[i].GetType())
                {
                    SlicerLayout[restorationIndex].MergeFrom(sourceList[i], unboundReferences, mergeBoundXObjects);
                }
                else
                {
                    // When the types differ, the slicer is replaced by an instance of the source's
                    // type before merging.
                    var oldItem = SlicerLayout[restorationIndex];
                    var oldReferences = new List<FrameworkItemReference>(oldItem.References);
                    SlicerLayout.RemoveAt(restorationIndex);
                    SlicerLayout.Insert(restorationIndex, (DimensionItemCache)Utility.CreateFrameworkItemInstance(this, bimlFile, sourceList[i].GetType(), ForceDisableIncrementalChangeTracking));
                    SlicerLayout[restorationIndex].MergeFrom(sourceList[i], unboundReferences, mergeBoundXObjects);

                    if (oldItem.Name == sourceList[i].Name)
                    {
                        foreach (var reference in oldReferences)
                        {
                            reference.RedirectReference(SlicerLayout[restorationIndex]);
                        }
                    }
                }

                restorationIndex++;
            }

            // Leftover slicers from this file are removed after the loop, skipping other files'
            // items.
            while (insertCount < 0)
            {
                for (; restorationIndex < SlicerLayout.Count && SlicerLayout[restorationIndex].BimlFile != bimlFile; restorationIndex++) ;
                SlicerLayout.RemoveAt(restorationIndex);
                insertCount++;
            }
        }

        /// <summary>
        /// Merges a <see cref="ValuesLayout" /> collection property with this <see cref="TableLayout" />.
        /// </summary>
        /// <param name="bimlFile">The <see cref="BimlFile" /> from which the collection property comes from.</param>
        /// <param name="sourceList">The <see cref="ValuesLayout" /> to merge with this <see cref="TableLayout" />.</param>
        /// <param name="unboundReferences">The unbound references from the partial <see cref="TableLayout" />.</param>
        /// <param name="mergeBoundXObjects">A <see cref="bool" /> of whether or not to overwrite changes made directly to the XObject.</param>
        private void ValuesLayout_MergeCollectionProperty(BimlFile bimlFile, VulcanCollection<MeasureCache> sourceList, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // ValuesLayout is merged the same way, but new instances are cast to MeasureCache, so
            // the source's value items must be of that type or a subclass of it.
            if (mergeBoundXObjects) Utility.MergeBoundXObjects(sourceList, ValuesLayout);
            // Example: source [M1, M2, M3] and ValuesLayout [M1, M2, M3] from this file give 0. No
            // inserts or removals happen, and every measure is merged in place by position without
            // any name check.
            int insertCount = sourceList.Count - ValuesLayout.Count(item => item.BimlFile == bimlFile);
            int restorationIndex = 0;
            for (int i = 0; i < sourceList.Count; i++)
            {
                // Value items from other files are skipped over, keeping their slots between this
                // file's measures.
                for (; restorationIndex < ValuesLayout.Count && ValuesLayout[restorationIndex].BimlFile != bimlFile; restorationIndex++) ;
                if (insertCount != 0)
                {
                    if (restorationIndex < ValuesLayout.Count && ValuesLayout[restorationIndex].Name == sourceList[i].Name)
                    {
                    }
                    else if (insertCount > 0)
                    {
                        // A new measure instance of the source's exact type is inserted at the
                        // current position.
                        ValuesLayout.Insert(restorationIndex, (MeasureCache)Utility.CreateFrameworkItemInstance(this, bimlFile, sourceList[i].GetType(), ForceDisableIncrementalChangeTracking));
                        insertCount--;
                    }
                    else
                    {
                        // Surplus measures at this position are dropped until one with the
                        // source's name is found.
                        while (insertCount < 0 && (restorationIndex >= ValuesLayout.Count || ValuesLayout[restorationIndex].Name != sourceList[i].Name))
                        {
                            ValuesLayout.RemoveAt(restorationIndex);
                            insertCount++;
                            for (; restorationIndex < ValuesLayout.Count && ValuesLayout[restorationIndex].BimlFile != bimlFile; restorationIndex++) ;
                        }
                    }
                }

                // When the types match, the existing measure object is merged and retained.
                if (ValuesLayout[restorationIndex].GetType() == sourceList[i].GetType())
                {
                    ValuesLayout[restorationIndex].MergeFrom(sourceList[i], unboundReferences, mergeBoundXObjects);
                }
                else
                {
                    // When the types differ, the measure at this index is swapped for a fresh
                    // instance of the source's type.
                    var oldItem = ValuesLayout[restorationIndex];
                    var oldReferences = new List<FrameworkItemReference>(oldItem.References);
                    ValuesLayout.RemoveAt(restorationIndex);
                    ValuesLayout.Insert(restorationIndex, (MeasureCache)Utility.CreateFrameworkItemInstance(this, bimlFile, sourceList[i].GetType(), ForceDisableIncrementalChangeTracking));
                    ValuesLayout[restorationIndex].MergeFrom(sourceList[i], unboundReferences, mergeBoundXObjects);

                    if (oldItem.Name == sourceList[i].Name)
                    {
                        foreach (var reference in oldReferences)
                        {
                            reference.RedirectReference(ValuesLayout[restorationIndex]);
                        }
                    }
                }

                restorationIndex++;
            }

            // Remaining surplus measures from this file are removed here.
            while (insertCount < 0)
            {
                for (; restorationIndex < ValuesLayout.Count && ValuesLayout[restorationIndex].BimlFile != bimlFile; restorationIndex++) ;
                ValuesLayout.RemoveAt(restorationIndex);
                insertCount++;
            }
        }

        /// <summary>
        /// Merges a <see cref="AllFields" /> collection property with this <see cref="TableLayout" />.
        /// </summary>
        /// <param name="bimlFile">The <see cref="BimlFile" /> from which the collection property comes from.</param>
        /// <param name="sourceList">The <see cref="AllFields" /> to merge with this <see cref="TableLayout" />.</param>
        /// <param name="unboundReferences">The unbound references from the partial <see cref="TableLayout" />.</param>
        /// <param name="mergeBoundXObjects">A <see cref="bool" /> of whether or not to overwrite changes made directly to the XObject.</param>
        private void AllFields_MergeCollectionProperty(BimlFile bimlFile, VulcanCollection<CubeItemCache> sourceList, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // AllFields is reconciled like the regions, but with CubeItemCache elements. It runs
            // after Name has been taken from the partial.
            if (mergeBoundXObjects) Utility.MergeBoundXObjects(sourceList, AllFields);
            // Example: AllFields [F1, F2, F3, F4] from this file and source [F2, F4] give −2. At i
            // = 0, F1 is removed (insertCount −1), F2 then matches and is merged. At i = 1, F3 is
            // removed (insertCount 0), and F4 is merged.
            int insertCount = sourceList.Count - AllFields.Count(item => item.BimlFile == bimlFile);
            int restorationIndex = 0;
            for (int i = 0; i < sourceList.Count; i++)
            {
                for (; restorationIndex < AllFields.Count && AllFields[restorationIndex].BimlFile != bimlFile; restorationIndex++) ;
                if (insertCount != 0)
                {
                    // A field whose name matches at this position is kept.
                    if (restorationIndex < AllFields.Count && AllFields[restorationIndex].Name == sourceList[i].Name)
                    {
                    }
                    else if (insertCount > 0)
                    {
                        // A missing field is inserted as a new CubeItemCache-compatible instance
                        // of the source's type.
                        AllFields.Insert(restorationIndex, (CubeItemCache)Utility.CreateFrameworkItemInstance(this, bimlFile, sourceList[i].GetType(), ForceDisableIncrementalChangeTracking));
                        insertCount--;
                    }
                    else
                    {
                        // Fields that do not match here are removed one at a time while a surplus
                        // remains.
                        while (insertCount < 0 && (restorationIndex >= AllFields.Count || AllFields[restorationIndex].Name != sourceList[i].Name))
                        {
                            AllFields.RemoveAt(restorationIndex);
                            insertCount++;
                            for (; restorationIndex < AllFields.Count && AllFields[restorationIndex].BimlFile != bimlFile; restorationIndex++) ;
                        }
                    }
                }

                // When the types match, the field is merged in place.
                if (AllFields[restorationIndex].GetType() == sourceList[i].GetType())
                {
                    AllFields[restorationIndex].MergeFrom(sourceList[i], unboundReferences, mergeBoundXObjects);
                }
                else
                {
                    // When the types differ, the field is replaced at the same index by an
                    // instance of the source's type.
                    var oldItem = AllFields[restorationIndex];
                    var oldReferences = new List<FrameworkItemReference>(oldItem.References);
                    AllFields.RemoveAt(restorationIndex);
                    AllFields.Insert(restorationIndex, (CubeItemCache)Utility.CreateFrameworkItemInstance(this, bimlFile, sourceList[i].GetType(), ForceDisableIncrementalChangeTracking));
                    AllFields[restorationIndex].MergeFrom(sourceList[i], unboundReferences, mergeBoundXObjects);

                    if (oldItem.Name == sourceList[i].Name)
                    {
                        foreach (var reference in oldReferences)
                        {
                            reference.RedirectReference(AllFields[restorationIndex]);
                        }
                    }
                }

                restorationIndex++;
            }

            // Trailing surplus fields from this file are removed after the loop.
            while (insertCount < 0)
            {
                for (; restorationIndex < AllFields.Count && AllFields[restorationIndex].BimlFile != bimlFile; restorationIndex++) ;
                AllFields.RemoveAt(restorationIndex);
                insertCount++;
            }
        }

        /// <summary>
        /// Performs an <see cref="AstEnginePropertyAction" /> on the <see cref="TableLayout" />.
        /// </summary>
        /// <param name="action">The <see cref="AstEnginePropertyAction" /> to operate on the <see cref="TableLayout" /> with.</param>
        /// <param name="bimlFileManager">The <see cref="BimlFileManager" /> to emit XML to.</param>
        public override void EmitXmlForAction(AstEnginePropertyAction action, BimlFileManager bimlFileManager)
        {
            // Base handling runs first. The action's PropertyName then selects at most one of the
            // branches below.
            base.EmitXmlForAction(action, bimlFileManager);

            // On a scoped-name change, every item that references this node re-emits the
            // referencing property at its recorded collection index, so the XML of those
            // properties is rebuilt.
            if (action.PropertyName == "ScopedName" && this.References != null)
            {
                foreach (var reference in this.References)
                {
                    reference.ReferencingItem.EmitXmlForProperty(reference.PropertyName, reference.CollectionIndex);
                }
            }

            // Collection properties are cast to AstEngineCollectionAction. The engine must report
            // these property names only with that action type, or the cast throws.
            if (action.PropertyName == "RowLayout") RowLayout_EmitCollectionXml((AstEngineCollectionAction)action, bimlFileManager);
            if (action.PropertyName == "ColumnLayout") ColumnLayout_EmitCollectionXml((AstEngineCollectionAction)action, bimlFileManager);
            if (action.PropertyName == "FilterLayout") FilterLayout_EmitCollectionXml((AstEngineCollectionAction)action, bimlFileManager);
            if (action.PropertyName == "SlicerLayout") SlicerLayout_EmitCollectionXml((AstEngineCollectionAction)action, bimlFileManager);
            if (action.PropertyName == "ValuesLayout") ValuesLayout_EmitCollectionXml((AstEngineCollectionAction)action, bimlFileManager);
            // Name is a single attribute, so it is rewritten as a whole rather than by index.
            if (action.PropertyName == "Name") Name_EmitSingletonXml();
            if (action.PropertyName == "AllFields") AllFields_EmitCollectionXml((AstEngineCollectionAction)action, bimlFileManager);
        }

        /// <summary>
        /// Emits a property's XML given its property name and its index.
        /// </summary>
        /// <param name="propertyName">The name of the property to build XML for.</param>
        /// <param name="index">The index of the property. -1 indicates non-collection property.</param>
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Collection properties are re-emitted by replacing the element at index. Name ignores
            // the index, which is −1 for non-collection properties.
            base.EmitXmlForProperty(propertyName, index);

            if (propertyName == "RowLayout") RowLayout_EmitCollectionReplaceXml(index);
            if (propertyName == "ColumnLayout") ColumnLayout_EmitCollectionReplaceXml(index);
            if (propertyName == "FilterLayout") FilterLayout_EmitCollectionReplaceXml(index);
            if (propertyName == "SlicerLayout") SlicerLayout_EmitCollectionReplaceXml(index);
            if (propertyName == "ValuesLayout") ValuesLayout_EmitCollectionReplaceXml(index);
            if (propertyName == "Name") Name_EmitSingletonXml();
            if (propertyName == "AllFields") AllFields_EmitCollectionReplaceXml(index);
        }

        /// <summary>
        /// Emits the XML for an entire <see cref="TableLayout" />.
        /// </summary>
        /// <param name="bimlFileManager">The <see cref="BimlFileManager" /> to emit XML to.</param>
        public override void EmitAllXml(BimlFileManager bimlFileManager)
        {
            // Rebuilds this node's XML from the model. The base emission runs first.
            base.EmitAllXml(bimlFileManager);

            // A RootItemXsdName that starts with '{' is an expanded name, and XName.Get parses it
            // as-is. Otherwise it goes into the model namespace. TableLayoutXsd takes the second
            // path.
            XName rootNodeName = RootItemXsdName.StartsWith("{", StringComparison.Ordinal) ? XName.Get(RootItemXsdName) : XName.Get(RootItemXsdName, "http://schemas.ixvatro.com/VividCubeModel.xsd");
            // The element is renamed first, so the wrappers and attribute added below go onto the
            // element that stays bound to this node.
            BoundXObject.XObject = XmlEmitter.ChangeXObjectName(BoundXObject.XObject, rootNodeName);

            // buildFromScratch is true, so an already bound wrapper is emptied before its children
            // are emitted again. An unbound wrapper is created only when the collection is not
            // empty.
            RowLayout_EmitCollectionAddWithWrapperXml(0, RowLayout.Count, bimlFileManager, true);
            foreach (var child in RowLayout)
            {
                // Each child then rebuilds its own subtree, after its element has been placed by
                // the wrapper call above.
                child.EmitAllXml(bimlFileManager);
            }

            ColumnLayout_EmitCollectionAddWithWrapperXml(0, ColumnLayout.Count, bimlFileManager, true);
            foreach (var child in ColumnLayout)
            {
                child.EmitAllXml(bimlFileManager);
            }

            FilterLayout_EmitCollectionAddWithWrapperXml(0, FilterLayout.Count, bimlFileManager, true);
            foreach (var child in FilterLayout)
            {
                child.EmitAllXml(bimlFileManager);
            }

            SlicerLayout_EmitCollectionAddWithWrapperXml(0, SlicerLayout.Count, bimlFileManager, true);
            foreach (var child in SlicerLayout)
            {
                child.EmitAllXml(bimlFileManager);
            }

            ValuesLayout_EmitCollectionAddWithWrapperXml(0, ValuesLayout.Count, bimlFileManager, true);
            foreach (var child in ValuesLayout)
            {
                child.EmitAllXml(bimlFileManager);
            }

            // This order (five regions, then the Name attribute, then AllFields) is the order in
            // which the wrappers are appended to the element.
            Name_EmitSingletonXml();

            AllFields_EmitCollectionAddWithWrapperXml(0, AllFields.Count, bimlFileManager, true);
            foreach (var child in AllFields)
            {
                child.EmitAllXml(bimlFileManager);
            }
        }

        #region Collection Emitting Methods

        /// <summary>
        /// Emits the XML for an AST Engine action.
        /// </summary>
        /// <param name="action">The action to emit XML for.</param>
        /// <param name="bimlFileManager">The <see cref="BimlFileManager" /> to emit XML to.</param>
        private void RowLayout_EmitCollectionXml(AstEngineCollectionAction action, BimlFileManager bimlFileManager)
        {
            // Translates one engine collection action into edits of the XML.
            if (action.ActionType == ActionType.Add)
            {
                // buildFromScratch is false, so an existing wrapper keeps its other children. A
                // new wrapper is made only when the added items make up the whole collection.
                this.RowLayout_EmitCollectionAddWithWrapperXml(action.NewStartingIndex, action.NewItems.Count, bimlFileManager, false);
            }

            if (action.ActionType == ActionType.Remove)
            {
                // Each removed item is located by OldStartingIndex plus its offset in the batch,
                // last item first, so no removal shifts the elements still to be found.
                // Example: removing two rows starting at 3 looks up indices 4 and 3.
                for (int i = action.OldItems.Count - 1; i >= 0; i--)
                {
                    this.RowLayout_EmitCollectionRemoveXml(i, action);
                }

                // Removing the last row also deletes the now empty RowLayout wrapper, together
                // with the text nodes just before it.
                if (this.RowLayout.Count == 0)
                {
                    this.RemoveCollectionXmlElement(this.RowLayout);
                }
            }

            if (action.ActionType == ActionType.Clear)
            {
                // Clear drops the whole wrapper at once instead of removing the children one by
                // one.
                this.RowLayout_EmitCollectionClearXml();
            }

            if (action.ActionType == ActionType.Move)
            {
                this.RowLayout_EmitCollectionMoveXml(action.OldStartingIndex, action.NewStartingIndex);
            }

            if (action.ActionType == ActionType.Replace)
            {
                // Replace swaps the element at the new index for the bound element of the item now
                // stored there.
                this.RowLayout_EmitCollectionReplaceXml(action.NewStartingIndex);
            }
        }

        /// <summary>
        /// Emits the XML for an AST Engine action.
        /// </summary>
        /// <param name="action">The action to emit XML for.</param>
        /// <param name="bimlFileManager">The <see cref="BimlFileManager" /> to emit XML to.</param>
        private void ColumnLayout_EmitCollectionXml(AstEngineCollectionAction action, BimlFileManager bimlFileManager)
        {
            if (action.ActionType == ActionType.Add)
            {
                // Adding columns appends or inserts elements for the reported range, creating the
                // ColumnLayout wrapper only if it does not exist and the range covers the whole
                // collection.
                this.ColumnLayout_EmitCollectionAddWithWrapperXml(action.NewStartingIndex, action.NewItems.Count, bimlFileManager, false);
            }

            if (action.ActionType == ActionType.Remove)
            {
                // Example: removing one column at index 0 looks up only index 0.
                for (int i = action.OldItems.Count - 1; i >= 0; i--)
                {
                    this.ColumnLayout_EmitCollectionRemoveXml(i, action);
                }

                // Once ColumnLayout is empty, its wrapper is removed, so no empty ColumnLayout
                // element remains.
                if (this.ColumnLayout.Count == 0)
                {
                    this.RemoveCollectionXmlElement(this.ColumnLayout);
                }
            }

            if (action.ActionType == ActionType.Clear)
            {
                this.ColumnLayout_EmitCollectionClearXml();
            }

            if (action.ActionType == ActionType.Move)
            {
                this.ColumnLayout_EmitCollectionMoveXml(action.OldStartingIndex, action.NewStartingIndex);
            }

            if (action.ActionType == ActionType.Replace)
            {
                // Replace rebinds the column now at NewStartingIndex and puts its element in place
                // of the old one.
                this.ColumnLayout_EmitCollectionReplaceXml(action.NewStartingIndex);
            }
        }

        /// <summary>
        /// Emits the XML for an AST Engine action.
        /// </summary>
        /// <param name="action">The action to emit XML for.</param>
        /// <param name="bimlFileManager">The <see cref="BimlFileManager" /> to emit XML to.</param>
        private void FilterLayout_EmitCollectionXml(AstEngineCollectionAction action, BimlFileManager bimlFileManager)
        {
            if (action.ActionType == ActionType.Add)
            {
                // Filter additions follow the same path, with NewItems.Count as the number of
                // consecutive elements to emit.
                this.FilterLayout_EmitCollectionAddWithWrapperXml(action.NewStartingIndex, action.NewItems.Count, bimlFileManager, false);
            }

            if (action.ActionType == ActionType.Remove)
            {
                for (int i = action.OldItems.Count - 1; i >= 0; i--)
                {
                    // Example: removing three filters from OldStartingIndex 1 removes the elements
                    // found at indices 3, 2 and 1.
                    this.FilterLayout_EmitCollectionRemoveXml(i, action);
                }

                // The empty-collection check runs after every removal in the batch has been
                // emitted.
                if (this.FilterLayout.Count == 0)
                {
                    this.RemoveCollectionXmlElement(this.FilterLayout);
                }
            }

            if (action.ActionType == ActionType.Clear)
            {
                this.FilterLayout_EmitCollectionClearXml();
            }

            if (action.ActionType == ActionType.Move)
            {
                this.FilterLayout_EmitCollectionMoveXml(action.OldStartingIndex, action.NewStartingIndex);
            }

            if (action.ActionType == ActionType.Replace)
            {
                this.FilterLayout_EmitCollectionReplaceXml(action.NewStartingIndex);
            }
        }

        /// <summary>
        /// Emits the XML for an AST Engine action.
        /// </summary>
        /// <param name="action">The action to emit XML for.</param>
        /// <param name="bimlFileManager">The <see cref="BimlFileManager" /> to emit XML to.</param>
        private void SlicerLayout_EmitCollectionXml(AstEngineCollectionAction action, BimlFileManager bimlFileManager)
        {
            if (action.ActionType == ActionType.Add)
            {
                // Slicer additions emit elements for indices NewStartingIndex up to
                // NewStartingIndex plus the item count, minus one.
                this.SlicerLayout_EmitCollectionAddWithWrapperXml(action.NewStartingIndex, action.NewItems.Count, bimlFileManager, false);
            }

            if (action.ActionType == ActionType.Remove)
            {
                for (int i = action.OldItems.Count - 1; i >= 0; i--)
                {
                    this.SlicerLayout_EmitCollectionRemoveXml(i, action);
                }

                if (this.SlicerLayout.Count == 0)
                {
                    // The SlicerLayout wrapper is dropped when the last slicer is removed.
                    this.RemoveCollectionXmlElement(this.SlicerLayout);
                }
            }

            if (action.ActionType == ActionType.Clear)
            {
                // Clear removes the SlicerLayout wrapper and unbinds it, so the next add creates a
                // new one.
                this.SlicerLayout_EmitCollectionClearXml();
            }

            if (action.ActionType == ActionType.Move)
            {
                this.SlicerLayout_EmitCollectionMoveXml(action.OldStartingIndex, action.NewStartingIndex);
            }

            if (action.ActionType == ActionType.Replace)
            {
                this.SlicerLayout_EmitCollectionReplaceXml(action.NewStartingIndex);
            }
        }

        /// <summary>
        /// Emits the XML for an AST Engine action.
        /// </summary>
        /// <param name="action">The action to emit XML for.</param>
        /// <param name="bimlFileManager">The <see cref="BimlFileManager" /> to emit XML to.</param>
        private void ValuesLayout_EmitCollectionXml(AstEngineCollectionAction action, BimlFileManager bimlFileManager)
        {
            if (action.ActionType == ActionType.Add)
            {
                // Value additions emit ValuesLayout elements for the new range.
                this.ValuesLayout_EmitCollectionAddWithWrapperXml(action.NewStartingIndex, action.NewItems.Count, bimlFileManager, false);
            }

            if (action.ActionType == ActionType.Remove)
            {
                for (int i = action.OldItems.Count - 1; i >= 0; i--)
                {
                    this.ValuesLayout_EmitCollectionRemoveXml(i, action);
                }

                if (this.ValuesLayout.Count == 0)
                {
                    // An emptied ValuesLayout loses its wrapper element.
                    this.RemoveCollectionXmlElement(this.ValuesLayout);
                }
            }

            if (action.ActionType == ActionType.Clear)
            {
                this.ValuesLayout_EmitCollectionClearXml();
            }

            if (action.ActionType == ActionType.Move)
            {
                this.ValuesLayout_EmitCollectionMoveXml(action.OldStartingIndex, action.NewStartingIndex);
            }

            if (action.ActionType == ActionType.Replace)
            {
                this.ValuesLayout_EmitCollectionReplaceXml(action.NewStartingIndex);
            }
        }

        /// <summary>
        /// Emits the XML for an AST Engine action.
        /// </summary>
        /// <param name="action">The action to emit XML for.</param>
        /// <param name="bimlFileManager">The <see cref="BimlFileManager" /> to emit XML to.</param>
        private void AllFields_EmitCollectionXml(AstEngineCollectionAction action, BimlFileManager bimlFileManager)
        {
            if (action.ActionType == ActionType.Add)
            {
                // AllFields additions emit elements for the new range, creating the AllFields
                // wrapper when needed.
                this.AllFields_EmitCollectionAddWithWrapperXml(action.NewStartingIndex, action.NewItems.Count, bimlFileManager, false);
            }

            if (action.ActionType == ActionType.Remove)
            {
                for (int i = action.OldItems.Count - 1; i >= 0; i--)
                {
                    this.AllFields_EmitCollectionRemoveXml(i, action);
                }

                if (this.AllFields.Count == 0)
                {
                    // The AllFields wrapper is removed once no fields remain.
                    this.RemoveCollectionXmlElement(this.AllFields);
                }
            }

            if (action.ActionType == ActionType.Clear)
            {
                this.AllFields_EmitCollectionClearXml();
            }

            if (action.ActionType == ActionType.Move)
            {
                this.AllFields_EmitCollectionMoveXml(action.OldStartingIndex, action.NewStartingIndex);
            }

            if (action.ActionType == ActionType.Replace)
            {
                this.AllFields_EmitCollectionReplaceXml(action.NewStartingIndex);
            }
        }

        /// <summary>
        /// Emits the XML for a <see cref="RowLayout" /> collection property.
        /// </summary>
        /// <param name="index">The index of the <see cref="RowLayout" /> collection property to emit the XML for.</param>
        /// <param name="bimlFileManager">The <see cref="BimlFileManager" /> to emit XML to.</param>
        private void RowLayout_EmitCollectionAddXml(int index, BimlFileManager bimlFileManager)
        {
            // The element that GetTargetCollectionXElement returns for this index is the insertion
            // anchor. When it is null, the child is appended to the wrapper instead.
            var xobjAnnotation = XmlEmitter.GetTargetCollectionXElement(RowLayout, index);
            var childItem = RowLayout[index];
            // Every row child element is named RowLayout in the model namespace, matching the
            // property's AstXNameBinding.
            var name = XName.Get("RowLayout", "http://schemas.ixvatro.com/VividCubeModel.xsd");
            // The child is reparented before it is bound, so it belongs to this node however it
            // was created.
            childItem.ParentItem = this;
            XObject childXObject = null;
            // An already bound child keeps its XML, renamed to RowLayout, so its content and
            // attributes are reused rather than rebuilt.
            if (childItem.BoundXObject.XObject != null)
            {
                childXObject = XmlEmitter.ChangeXObjectName(childItem.BoundXObject.XObject, name);
                if (bimlFileManager != null)
                if (bimlFileManager != null)
                {
                    // When LINQ to XML adds an element that already has a parent, it adds a copy.
                    // Detaching the element first, while the manager changes a node's type, lets
                    // the bound instance itself be moved.
                    if (bimlFileManager.IsInChangeNodeType && childXObject.Parent != null)
                    {
                        ((XElement)childXObject).Remove();
                    }
                }
            }
            else
            {
                // An unbound child gets a new empty element named by its own GetXObjectName.
                childXObject = new XElement(childItem.GetXObjectName());
            }

            // The binding records the element together with the property name RowLayout.
            childItem.BoundXObject = new XObjectMapping(childXObject, "RowLayout");

            if (bimlFileManager != null)
            if (bimlFileManager != null)
            {
                // When emitting to several files, a child with no BimlFile is handed to
                // AddRootNodeBimlFile and is not placed inline here.
                if (!bimlFileManager.EmitSingleFile && childItem.BimlFile == null)
                {
                    bimlFileManager.AddRootNodeBimlFile(childItem);
                    return;
                }
            }

            // With no anchor but a bound wrapper, the child is appended at the end of the wrapper
            // with indentation.
            if (xobjAnnotation == null && RowLayout.BoundXObject.XObject != null)
            {
                var collectionElement = RowLayout.BoundXObject.XObject as XElement;
                bool usesTabSpacing = XmlEmitter.UsesTabSpacing(collectionElement);
                // If the wrapper already has nodes, a tab or four spaces go before the child.
                // Otherwise the padding comes from GetLeftPadding one level deeper. The right
                // padding, at the wrapper's own level, closes the line.
                var leftPadding = (collectionElement.Nodes().Count() > 0) ? (usesTabSpacing ? new XText("\t") : new XText("    ")) : XmlEmitter.GetLeftPadding(collectionElement, 1, true, usesTabSpacing);
                var rightPadding = XmlEmitter.GetLeftPadding(collectionElement, 0, true, usesTabSpacing);

                // Padding is added only when both sides exist. If either is missing, the child is
                // added without any surrounding text.
                if (leftPadding != null && rightPadding != null)
                {
                    collectionElement.Add(leftPadding, childXObject, rightPadding);
                }
                else
                {
                    collectionElement.Add(childXObject);
                }
            }
            else if (xobjAnnotation != null)
            {
                // At index 0 the child goes before the anchor. At any other index it goes after
                // the anchor, preceded by the anchor's padding or, when there is none, a newline.
                if (index == 0)
                {
                    xobjAnnotation.AddBeforeSelf(childXObject);
                }
                else
                {
                    var padding = XmlEmitter.GetLeftPadding(xobjAnnotation, 0, true);

                    if (padding != null)
                    {
                        xobjAnnotation.AddAfterSelf(padding, childXObject);
                    }
                    else
                    {
                        xobjAnnotation.AddAfterSelf(new XText(Environment.NewLine), childXObject);
                    }
                }
            }
        }

        /// <summary>
        /// Emits the XML for a <see cref="RowLayout" /> collection property.
        /// </summary>
        /// <param name="startingIndex">The index of the first <see cref="RowLayout" /> collection property to emit the XML for.</param>
        /// <param name="count">The number of <see cref="RowLayout" /> collection properties to emit the XML for.</param>
        /// <param name="bimlFileManager">The <see cref="BimlFileManager" /> to emit XML to.</param>
        private void RowLayout_EmitCollectionAddWithWrapperXml(int startingIndex, int count, BimlFileManager bimlFileManager, bool buildFromScratch)
        {
            XElement wrapperXmlElement = null;
            // An unbound collection gets a new wrapper only when this batch is the entire,
            // non-empty collection. Example: Count 3 with count 3 creates the wrapper; adding 1
            // item to a collection of 3 does not.
            if (RowLayout.BoundXObject == null || RowLayout.BoundXObject.XObject == null)
            {
                if (RowLayout.Count == count && count > 0)
                {
                    wrapperXmlElement = XmlEmitter.CreateCollectionXmlElement(RowLayout, "RowLayout", "http://schemas.ixvatro.com/VividCubeModel.xsd");
                }
            }
            else if (buildFromScratch && RowLayout.BoundXObject != null && RowLayout.BoundXObject.XObject != null)
            {
                ((XElement)RowLayout.BoundXObject.XObject).RemoveAll();
            }

            if (wrapperXmlElement != null)
            {
                // The new wrapper is appended to this node's own element. If that element already
                // has nodes, a tab or four spaces go before it, depending on whether the element
                // uses tab spacing; otherwise the padding is computed one level deeper.
                var parentElement = (XElement)BoundXObject.XObject;
                bool usesTabSpacing = XmlEmitter.UsesTabSpacing(parentElement);
                XText leftPadding = null;
                if (parentElement.Nodes().Count() > 0)
                {
                    leftPadding = usesTabSpacing ? new XText("\t") : new XText("    ");
                }
                else
                {
                    leftPadding = XmlEmitter.GetLeftPadding(parentElement, 1, true, usesTabSpacing);
                }

                var rightPadding = XmlEmitter.GetLeftPadding(parentElement, 0, true, usesTabSpacing);
                // The wrapper is padded on both sides only when both paddings were found.
                // Otherwise it is added bare.
                if (leftPadding != null && rightPadding != null)
                {
                    parentElement.Add(leftPadding, wrapperXmlElement, rightPadding);
                }
                else
                {
                    parentElement.Add(wrapperXmlElement);
                }
            }

            // Children are emitted one by one at startingIndex, startingIndex + 1 and so on.
            // Example: startingIndex 2 and count 2 emit indices 2 and 3.
            for (int i = 0; i < count; i++)
            {
                this.RowLayout_EmitCollectionAddXml(startingIndex + i, bimlFileManager);
            }
        }

        /// <summary>
        /// Emits the XML for a <see cref="RowLayout" /> collection property.
        /// </summary>
        /// <param name="index">The index of the <see cref="RowLayout" /> collection property to emit the XML for.</param>
        /// <param name="action">The action to emit XML for.</param>
        private void RowLayout_EmitCollectionRemoveXml(int index, AstEngineCollectionAction action)
        {
            // The element is found at the action's old starting index plus the offset within the
            // removed batch.
            var xobjAnnotation = XmlEmitter.GetTargetCollectionXElement(RowLayout, action.OldStartingIndex + index, true);

            if (xobjAnnotation != null)
            {
                var prevTextNode = xobjAnnotation.PreviousNode as XText;
                // Deletes the run of whitespace-only text nodes directly before the element,
                // walking backwards. Removing a row therefore leaves no blank indented line
                // behind. A non-whitespace text node stops the walk.
                while (prevTextNode != null && prevTextNode.ToString().Trim().Length == 0)
                {
                    var prevPrevTextNode = prevTextNode.PreviousNode as XText;
                    prevTextNode.Remove();
                    prevTextNode = prevPrevTextNode;
                }

                // Nothing happens when no element is found for that index.
                xobjAnnotation.Remove();
            }
        }

        /// <summary>
        /// Emits the XML for a <see cref="RowLayout" /> collection property.
        /// </summary>
        private void RowLayout_EmitCollectionClearXml()
        {
            // Only a wrapper still attached to a parent is removed. Its binding is then cleared,
            // which the add path checks in order to build a new wrapper later.
            if (RowLayout.BoundXObject != null && RowLayout.BoundXObject.XObject != null && ((XElement)RowLayout.BoundXObject.XObject).Parent != null)
            {
                ((XElement)RowLayout.BoundXObject.XObject).Remove();
                RowLayout.BoundXObject = null;
            }
        }

        /// <summary>
        /// Emits the XML for a <see cref="RowLayout" /> collection property.
        /// </summary>
        /// <param name="oldIndex">The old index of the <see cref="RowLayout" /> collection property.</param>
        /// <param name="newIndex">The new index of the <see cref="RowLayout" /> collection property.</param>
        private void RowLayout_EmitCollectionMoveXml(int oldIndex, int newIndex)
        {
        }

        /// <summary>
        /// Emits the XML for a <see cref="RowLayout" /> collection property.
        /// </summary>
        /// <param name="index">The index of the <see cref="RowLayout" /> collection property to emit the XML for.</param>
        private void RowLayout_EmitCollectionReplaceXml(int index)
        {
            // The existing element at index is replaced in place by the child's own bound element,
            // renamed to RowLayout. The child must already be bound to an element.
            var xobjAnnotation = XmlEmitter.GetTargetCollectionXElement(RowLayout, index, true);
            var childItem = RowLayout[index];
            var name = XName.Get("RowLayout", "http://schemas.ixvatro.com/VividCubeModel.xsd");
            childItem.ParentItem = this;
            var childXObject = XmlEmitter.ChangeXObjectName(childItem.BoundXObject.XObject, name);
            // Rebinding before the swap records the renamed element with the RowLayout property
            // name.
            childItem.BoundXObject = new XObjectMapping(childXObject, "RowLayout");

            xobjAnnotation.ReplaceWith(childXObject);
        }

        /// <summary>
        /// Emits the XML for a <see cref="ColumnLayout" /> collection property.
        /// </summary>
        /// <param name="index">The index of the <see cref="ColumnLayout" /> collection property to emit the XML for.</param>
        /// <param name="bimlFileManager">The <see cref="BimlFileManager" /> to emit XML to.</param>
        private void ColumnLayout_EmitCollectionAddXml(int index, BimlFileManager bimlFileManager)
        {
            // Uses the same anchor lookup as for rows, here over ColumnLayout.
            var xobjAnnotation = XmlEmitter.GetTargetCollectionXElement(ColumnLayout, index);
            var childItem = ColumnLayout[index];
            // Column child elements are named ColumnLayout in the model namespace.
            var name = XName.Get("ColumnLayout", "http://schemas.ixvatro.com/VividCubeModel.xsd");
            childItem.ParentItem = this;
            XObject childXObject = null;
            // A column that already has an element reuses it under the ColumnLayout name.
            if (childItem.BoundXObject.XObject != null)
            {
                childXObject = XmlEmitter.ChangeXObjectName(childItem.BoundXObject.XObject, name);
                if (bimlFileManager != null)
                if (bimlFileManager != null)
                {
                    // While a node type is being changed, an attached element is detached so that
                    // the instance itself, not a copy, ends up in this collection.
                    if (bimlFileManager.IsInChangeNodeType && childXObject.Parent != null)
                    {
                        ((XElement)childXObject).Remove();
                    }
                }
            }
            else
            {
                // A column without an element gets a new element named by its own XSD name.
                childXObject = new XElement(childItem.GetXObjectName());
            }

            childItem.BoundXObject = new XObjectMapping(childXObject, "ColumnLayout");

            if (bimlFileManager != null)
            if (bimlFileManager != null)
            {
                // In multi-file emission, a column with no BimlFile is passed to the manager as a
                // root node and the method returns without placing it.
                if (!bimlFileManager.EmitSingleFile && childItem.BimlFile == null)
                {
                    bimlFileManager.AddRootNodeBimlFile(childItem);
                    return;
                }
            }

            // With no anchor, the column is appended to the bound ColumnLayout wrapper.
            if (xobjAnnotation == null && ColumnLayout.BoundXObject.XObject != null)
            {
                var collectionElement = ColumnLayout.BoundXObject.XObject as XElement;
                bool usesTabSpacing = XmlEmitter.UsesTabSpacing(collectionElement);
                // A wrapper that already has nodes gets a tab or four spaces before the new column;
                // an empty wrapper gets computed indentation.
                var leftPadding = (collectionElement.Nodes().Count() > 0) ? (usesTabSpacing ? new XText("\t") : new XText("    ")) : XmlEmitter.GetLeftPadding(collectionElement, 1, true, usesTabSpacing);
                var rightPadding = XmlEmitter.GetLeftPadding(collectionElement, 0, true, usesTabSpacing);

                if (leftPadding != null && rightPadding != null)
                {
                    collectionElement.Add(leftPadding, childXObject, rightPadding);
                }
                else
                {
                    collectionElement.Add(childXObject);
                }
            }
            else if (xobjAnnotation != null)
            {
                // The first column is placed before the anchor; later columns are placed after it
                // with padding or a newline.
                if (index == 0)
                {
                    xobjAnnotation.AddBeforeSelf(childXObject);
                }
                else
                {
                    var padding = XmlEmitter.GetLeftPadding(xobjAnnotation, 0, true);

                    if (padding != null)
                    {
                        xobjAnnotation.AddAfterSelf(padding, childXObject);
                    }
                    else
                    {
                        xobjAnnotation.AddAfterSelf(new XText(Environment.NewLine), childXObject);
                    }
                }
            }
        }

        /// <summary>
        /// Emits the XML for a <see cref="ColumnLayout" /> collection property.
        /// </summary>
        /// <param name="startingIndex">The index of the first <see cref="ColumnLayout" /> collection property to emit the XML for.</param>
        /// <param name="count">The number of <see cref="ColumnLayout" /> collection properties to emit the XML for.</param>
        /// <param name="bimlFileManager">The <see cref="BimlFileManager" /> to emit XML to.</param>
        private void ColumnLayout_EmitCollectionAddWithWrapperXml(int startingIndex, int count, BimlFileManager bimlFileManager, bool buildFromScratch)
        {
            XElement wrapperXmlElement = null;
            // A ColumnLayout wrapper is created only for an unbound collection whose whole,
            // non-empty content is being emitted.
            if (ColumnLayout.BoundXObject == null || ColumnLayout.BoundXObject.XObject == null)
            {
                if (ColumnLayout.Count == count && count > 0)
                {
                    wrapperXmlElement = XmlEmitter.CreateCollectionXmlElement(ColumnLayout, "ColumnLayout", "http://schemas.ixvatro.com/VividCubeModel.xsd");
                }
            }
            else if (buildFromScratch && ColumnLayout.BoundXObject != null && ColumnLayout.BoundXObject.XObject != null)
            {
                ((XElement)ColumnLayout.BoundXObject.XObject).RemoveAll();
            }

            if (wrapperXmlElement != null)
            {
                // The wrapper is added under this node's element, indented to match that element's
                // existing style.
                var parentElement = (XElement)BoundXObject.XObject;
                bool usesTabSpacing = XmlEmitter.UsesTabSpacing(parentElement);
                XText leftPadding = null;
                if (parentElement.Nodes().Count() > 0)
                {
                    leftPadding = usesTabSpacing ? new XText("\t") : new XText("    ");
                }
                else
                {
                    leftPadding = XmlEmitter.GetLeftPadding(parentElement, 1, true, usesTabSpacing);
                }

                var rightPadding = XmlEmitter.GetLeftPadding(parentElement, 0, true, usesTabSpacing);
                if (leftPadding != null && rightPadding != null)
                {
                    parentElement.Add(leftPadding, wrapperXmlElement, rightPadding);
                }
                else
                {
                    parentElement.Add(wrapperXmlElement);
                }
            }

            // Each column element is emitted in turn from startingIndex.
            for (int i = 0; i < count; i++)
            {
                this.ColumnLayout_EmitCollectionAddXml(startingIndex + i, bimlFileManager);
            }
        }

        /// <summary>
        /// Emits the XML for a <see cref="ColumnLayout" /> collection property.
        /// </summary>
        /// <param name="index">The index of the <see cref="ColumnLayout" /> collection property to emit the XML for.</param>
        /// <param name="action">The action to emit XML for.</param>
        private void ColumnLayout_EmitCollectionRemoveXml(int index, AstEngineCollectionAction action)
        {
            // Looks up the removed column's element by its old index plus the offset within the
            // batch.
            var xobjAnnotation = XmlEmitter.GetTargetCollectionXElement(ColumnLayout, action.OldStartingIndex + index, true);

            if (xobjAnnotation != null)
            {
                var prevTextNode = xobjAnnotation.PreviousNode as XText;
                // Leading whitespace-only text nodes are removed together with the column element.
                while (prevTextNode != null && prevTextNode.ToString().Trim().Length == 0)
                {
                    var prevPrevTextNode = prevTextNode.PreviousNode as XText;
                    prevTextNode.Remove();
                    prevTextNode = prevPrevTextNode;
                }

                xobjAnnotation.Remove();
            }
        }

        /// <summary>
        /// Emits the XML for a <see cref="ColumnLayout" /> collection property.
        /// </summary>
        private void ColumnLayout_EmitCollectionClearXml()
        {
            // Detaches the ColumnLayout wrapper and unbinds the collection, provided it is still
            // attached.
            if (ColumnLayout.BoundXObject != null && ColumnLayout.BoundXObject.XObject != null && ((XElement)ColumnLayout.BoundXObject.XObject).Parent != null)
            {
                ((XElement)ColumnLayout.BoundXObject.XObject).Remove();
                ColumnLayout.BoundXObject = null;
            }
        }

        /// <summary>
        /// Emits the XML for a <see cref="ColumnLayout" /> collection property.
        /// </summary>
        /// <param name="oldIndex">The old index of the <see cref="ColumnLayout" /> collection property.</param>
        /// <param name="newIndex">The new index of the <see cref="ColumnLayout" /> collection property.</param>
        private void ColumnLayout_EmitCollectionMoveXml(int oldIndex, int newIndex)
        {
        }

        /// <summary>
        /// Emits the XML for a <see cref="ColumnLayout" /> collection property.
        /// </summary>
        /// <param name="index">The index of the <see cref="ColumnLayout" /> collection property to emit the XML for.</param>
        private void ColumnLayout_EmitCollectionReplaceXml(int index)
        {
            // Swaps the column element at index for the item's bound element, renamed to
            // ColumnLayout.
            var xobjAnnotation = XmlEmitter.GetTargetCollectionXElement(ColumnLayout, index, true);
            var childItem = ColumnLayout[index];
            var name = XName.Get("ColumnLayout", "http://schemas.ixvatro.com/VividCubeModel.xsd");
            childItem.ParentItem = this;
            var childXObject = XmlEmitter.ChangeXObjectName(childItem.BoundXObject.XObject, name);
            childItem.BoundXObject = new XObjectMapping(childXObject, "ColumnLayout");

            xobjAnnotation.ReplaceWith(childXObject);
        }

        /// <summary>
        /// Emits the XML for a <see cref="FilterLayout" /> collection property.
        /// </summary>
        /// <param name="index">The index of the <see cref="FilterLayout" /> collection property to emit the XML for.</param>
        /// <param name="bimlFileManager">The <see cref="BimlFileManager" /> to emit XML to.</param>
        private void FilterLayout_EmitCollectionAddXml(int index, BimlFileManager bimlFileManager)
        {
            // Same add path for filters, anchored on the element returned for this index.
            var xobjAnnotation = XmlEmitter.GetTargetCollectionXElement(FilterLayout, index);
            var childItem = FilterLayout[index];
            // Filter child elements are named FilterLayout in the model namespace.
            var name = XName.Get("FilterLayout", "http://schemas.ixvatro.com/VividCubeModel.xsd");
            childItem.ParentItem = this;
            XObject childXObject = null;
            // A bound filter keeps its existing element content under the new name.
            if (childItem.BoundXObject.XObject != null)
            {
                childXObject = XmlEmitter.ChangeXObjectName(childItem.BoundXObject.XObject, name);
                if (bimlFileManager != null)
                if (bimlFileManager != null)
                {
                    if (bimlFileManager.IsInChangeNodeType && childXObject.Parent != null)
                    {
                        ((XElement)childXObject).Remove();
                    }
                }
            }
            else
            {
                // An unbound filter gets a new element.
                childXObject = new XElement(childItem.GetXObjectName());
            }

            childItem.BoundXObject = new XObjectMapping(childXObject, "FilterLayout");

            if (bimlFileManager != null)
            if (bimlFileManager != null)
            {
                // A filter with no BimlFile is handed to the manager in multi-file emission and
                // not added here.
                if (!bimlFileManager.EmitSingleFile && childItem.BimlFile == null)
                {
                    bimlFileManager.AddRootNodeBimlFile(childItem);
                    return;
                }
            }

            // Without an anchor, the filter is appended to the FilterLayout wrapper when the
            // wrapper exists. When neither exists, nothing is placed.
            if (xobjAnnotation == null && FilterLayout.BoundXObject.XObject != null)
            {
                var collectionElement = FilterLayout.BoundXObject.XObject as XElement;
                bool usesTabSpacing = XmlEmitter.UsesTabSpacing(collectionElement);
                var leftPadding = (collectionElement.Nodes().Count() > 0) ? (usesTabSpacing ? new XText("\t") : new XText("    ")) : XmlEmitter.GetLeftPadding(collectionElement, 1, true, usesTabSpacing);
                var rightPadding = XmlEmitter.GetLeftPadding(collectionElement, 0, true, usesTabSpacing);

                if (leftPadding != null && rightPadding != null)
                {
                    collectionElement.Add(leftPadding, childXObject, rightPadding);
                }
                else
                {
                    collectionElement.Add(childXObject);
                }
            }
            else if (xobjAnnotation != null)
            {
                // Index 0 inserts before the anchor; other indices insert after it.
                if (index == 0)
                {
                    xobjAnnotation.AddBeforeSelf(childXObject);
                }
                else
                {
                    var padding = XmlEmitter.GetLeftPadding(xobjAnnotation, 0, true);

                    if (padding != null)
                    {
                        xobjAnnotation.AddAfterSelf(padding, childXObject);
                    }
                    else
                    {
                        xobjAnnotation.AddAfterSelf(new XText(Environment.NewLine), childXObject);
                    }
                }
            }
        }

        /// <summary>
        /// Emits the XML for a <see cref="FilterLayout" /> collection property.
        /// </summary>
        /// <param name="startingIndex">The index of the first <see cref="FilterLayout" /> collection property to emit the XML for.</param>
        /// <param name="count">The number of <see cref="FilterLayout" /> collection properties to emit the XML for.</param>
        /// <param name="bimlFileManager">The <see cref="BimlFileManager" /> to emit XML to.</param>
        private void FilterLayout_EmitCollectionAddWithWrapperXml(int startingIndex, int count, BimlFileManager bimlFileManager, bool buildFromScratch)
        {
            XElement wrapperXmlElement = null;
            // A FilterLayout wrapper is created only when the collection is unbound and the whole
            // non-empty collection is being added.
            if (FilterLayout.BoundXObject == null || FilterLayout.BoundXObject.XObject == null)
            {
                if (FilterLayout.Count == count && count > 0)
                {
                    wrapperXmlElement = XmlEmitter.CreateCollectionXmlElement(FilterLayout, "FilterLayout", "http://schemas.ixvatro.com/VividCubeModel.xsd");
                }
            }
            else if (buildFromScratch && FilterLayout.BoundXObject != null && FilterLayout.BoundXObject.XObject != null)
            {
                ((XElement)FilterLayout.BoundXObject.XObject).RemoveAll();
            }

            if (wrapperXmlElement != null)
            {
                // The wrapper is attached to this node's element with matching indentation.
                var parentElement = (XElement)BoundXObject.XObject;
                bool usesTabSpacing = XmlEmitter.UsesTabSpacing(parentElement);
                XText leftPadding = null;
                if (parentElement.Nodes().Count() > 0)
                {
                    leftPadding = usesTabSpacing ? new XText("\t") : new XText("    ");
                }
                else
                {
                    leftPadding = XmlEmitter.GetLeftPadding(parentElement, 1, true, usesTabSpacing);
                }

                var rightPadding = XmlEmitter.GetLeftPadding(parentElement, 0, true, usesTabSpacing);
                if (leftPadding != null && rightPadding != null)
                {
                    parentElement.Add(leftPadding, wrapperXmlElement, rightPadding);
                }
                else
                {
                    parentElement.Add(wrapperXmlElement);
                }
            }

            // Filter elements are emitted in index order from startingIndex.
            for (int i = 0; i < count; i++)
            {
                this.FilterLayout_EmitCollectionAddXml(startingIndex + i, bimlFileManager);
            }
        }

        /// <summary>
        /// Emits the XML for a <see cref="FilterLayout" /> collection property.
        /// </summary>
        /// <param name="index">The index of the <see cref="FilterLayout" /> collection property to emit the XML for.</param>
        /// <param name="action">The action to emit XML for.</param>
        private void FilterLayout_EmitCollectionRemoveXml(int index, AstEngineCollectionAction action)
        {
            // Removes the filter element at the old index, with its leading whitespace.
            var xobjAnnotation = XmlEmitter.GetTargetCollectionXElement(FilterLayout, action.OldStartingIndex + index, true);

            if (xobjAnnotation != null)
            {
                var prevTextNode = xobjAnnotation.PreviousNode as XText;
                while (prevTextNode != null && prevTextNode.ToString().Trim().Length == 0)
                {
                    var prevPrevTextNode = prevTextNode.PreviousNode as XText;
                    prevTextNode.Remove();
                    prevTextNode = prevPrevTextNode;
                }

                xobjAnnotation.Remove();
            }
        }

        /// <summary>
        /// Emits the XML for a <see cref="FilterLayout" /> collection property.
        /// </summary>
        private void FilterLayout_EmitCollectionClearXml()
        {
            // Detaches and unbinds the FilterLayout wrapper.
            if (FilterLayout.BoundXObject != null && FilterLayout.BoundXObject.XObject != null && ((XElement)FilterLayout.BoundXObject.XObject).Parent != null)
            {
                ((XElement)FilterLayout.BoundXObject.XObject).Remove();
                FilterLayout.BoundXObject = null;
            }
        }

        /// <summary>
        /// Emits the XML for a <see cref="FilterLayout" /> collection property.
        /// </summary>
        /// <param name="oldIndex">The old index of the <see cref="FilterLayout" /> collection property.</param>
        /// <param name="newIndex">The new index of the <see cref="FilterLayout" /> collection property.</param>
        private void FilterLayout_EmitCollectionMoveXml(int oldIndex, int newIndex)
        {
        }

        /// <summary>
        /// Emits the XML for a <see cref="FilterLayout" /> collection property.
        /// </summary>
        /// <param name="index">The index of the <see cref="FilterLayout" /> collection property to emit the XML for.</param>
        private void FilterLayout_EmitCollectionReplaceXml(int index)
        {
            // Replaces the filter element at index with the item's renamed bound element.
            var xobjAnnotation = XmlEmitter.GetTargetCollectionXElement(FilterLayout, index, true);
            var childItem = FilterLayout[index];
            var name = XName.Get("FilterLayout", "http://schemas.ixvatro.com/VividCubeModel.xsd");
            childItem.ParentItem = this;
            var childXObject = XmlEmitter.ChangeXObjectName(childItem.BoundXObject.XObject, name);
            childItem.BoundXObject = new XObjectMapping(childXObject, "FilterLayout");

            xobjAnnotation.ReplaceWith(childXObject);
        }

        /// <summary>
        /// Emits the XML for a <see cref="SlicerLayout" /> collection property.
        /// </summary>
        /// <param name="index">The index of the <see cref="SlicerLayout" /> collection property to emit the XML for.</param>
        /// <param name="bimlFileManager">The <see cref="BimlFileManager" /> to emit XML to.</param>
        private void SlicerLayout_EmitCollectionAddXml(int index, BimlFileManager bimlFileManager)
        {
            // Same add path for slicers.
            var xobjAnnotation = XmlEmitter.GetTargetCollectionXElement(SlicerLayout, index);
            var childItem = SlicerLayout[index];
            // Slicer child elements are named SlicerLayout in the model namespace.
            var name = XName.Get("SlicerLayout", "http://schemas.ixvatro.com/VividCubeModel.xsd");
            childItem.ParentItem = this;
            XObject childXObject = null;
            // A bound slicer's element is reused under the SlicerLayout name.
            if (childItem.BoundXObject.XObject != null)
            {
                childXObject = XmlEmitter.ChangeXObjectName(childItem.BoundXObject.XObject, name);
                if (bimlFileManager != null)
                if (bimlFileManager != null)
                {
                    if (bimlFileManager.IsInChangeNodeType && childXObject.Parent != null)
                    {
                        ((XElement)childXObject).Remove();
                    }
                }
            }
            else
            {
                // An unbound slicer gets a new element.
                childXObject = new XElement(childItem.GetXObjectName());
            }

            childItem.BoundXObject = new XObjectMapping(childXObject, "SlicerLayout");

            if (bimlFileManager != null)
            if (bimlFileManager != null)
            {
                // In multi-file emission, a slicer with no BimlFile goes to the manager instead of
                // being placed here.
                if (!bimlFileManager.EmitSingleFile && childItem.BimlFile == null)
                {
                    bimlFileManager.AddRootNodeBimlFile(childItem);
                    return;
                }
            }

            // Without an anchor, the slicer is appended to the bound SlicerLayout wrapper.
            if (xobjAnnotation == null && SlicerLayout.BoundXObject.XObject != null)
            {
                var collectionElement = SlicerLayout.BoundXObject.XObject as XElement;
                bool usesTabSpacing = XmlEmitter.UsesTabSpacing(collectionElement);
                var leftPadding = (collectionElement.Nodes().Count() > 0) ? (usesTabSpacing ? new XText("\t") : new XText("    ")) : XmlEmitter.GetLeftPadding(collectionElement, 1, true, usesTabSpacing);
                var rightPadding = XmlEmitter.GetLeftPadding(collectionElement, 0, true, usesTabSpacing);

                if (leftPadding != null && rightPadding != null)
                {
                    collectionElement.Add(leftPadding, childXObject, rightPadding);
                }
                else
                {
                    collectionElement.Add(childXObject);
                }
            }
            else if (xobjAnnotation != null)
            {
                // Before the anchor at index 0, after it otherwise.
                if (index == 0)
                {
                    xobjAnnotation.AddBeforeSelf(childXObject);
                }
                else
                {
                    var padding = XmlEmitter.GetLeftPadding(xobjAnnotation, 0, true);

                    if (padding != null)
                    {
                        xobjAnnotation.AddAfterSelf(padding, childXObject);
                    }
                    else
                    {
                        xobjAnnotation.AddAfterSelf(new XText(Environment.NewLine), childXObject);
                    }
                }
            }
        }

        /// <summary>
        /// Emits the XML for a <see cref="SlicerLayout" /> collection property.
        /// </summary>
        /// <param name="startingIndex">The index of the first <see cref="SlicerLayout" /> collection property to emit the XML for.</param>
        /// <param name="count">The number of <see cref="SlicerLayout" /> collection properties to emit the XML for.</param>
        /// <param name="bimlFileManager">The <see cref="BimlFileManager" /> to emit XML to.</param>
        private void SlicerLayout_EmitCollectionAddWithWrapperXml(int startingIndex, int count, BimlFileManager bimlFileManager, bool buildFromScratch)
        {
            XElement wrapperXmlElement = null;
            // A SlicerLayout wrapper is created only for a full, non-empty, unbound collection.
            if (SlicerLayout.BoundXObject == null || SlicerLayout.BoundXObject.XObject == null)
            {
                if (SlicerLayout.Count == count && count > 0)
                {
                    wrapperXmlElement = XmlEmitter.CreateCollectionXmlElement(SlicerLayout, "SlicerLayout", "http://schemas.ixvatro.com/VividCubeModel.xsd");
                }
            }
            else if (buildFromScratch && SlicerLayout.BoundXObject != null && SlicerLayout.BoundXObject.XObject != null)
            {
                ((XElement)SlicerLayout.BoundXObject.XObject).RemoveAll();
            }

            if (wrapperXmlElement != null)
            {
                // The wrapper is added to this node's element with indentation.
                var parentElement = (XElement)BoundXObject.XObject;
                bool usesTabSpacing = XmlEmitter.UsesTabSpacing(parentElement);
                XText leftPadding = null;
                if (parentElement.Nodes().Count() > 0)
                {
                    leftPadding = usesTabSpacing ? new XText("\t") : new XText("    ");
                }
                else
                {
                    leftPadding = XmlEmitter.GetLeftPadding(parentElement, 1, true, usesTabSpacing);
                }

                var rightPadding = XmlEmitter.GetLeftPadding(parentElement, 0, true, usesTabSpacing);
                if (leftPadding != null && rightPadding != null)
                {
                    parentElement.Add(leftPadding, wrapperXmlElement, rightPadding);
                }
                else
                {
                    parentElement.Add(wrapperXmlElement);
                }
            }

            // Slicer elements are emitted in order.
            for (int i = 0; i < count; i++)
            {
                this.SlicerLayout_EmitCollectionAddXml(startingIndex + i, bimlFileManager);
            }
        }

        /// <summary>
        /// Emits the XML for a <see cref="SlicerLayout" /> collection property.
        /// </summary>
        /// <param name="index">The index of the <see cref="SlicerLayout" /> collection property to emit the XML for.</param>
        /// <param name="action">The action to emit XML for.</param>
        private void SlicerLayout_EmitCollectionRemoveXml(int index, AstEngineCollectionAction action)
        {
            // Removes the slicer element at the old index, with its leading whitespace.
            var xobjAnnotation = XmlEmitter.GetTargetCollectionXElement(SlicerLayout, action.OldStartingIndex + index, true);

            if (xobjAnnotation != null)
            {
                var prevTextNode = xobjAnnotation.PreviousNode as XText;
                while (prevTextNode != null && prevTextNode.ToString().Trim().Length == 0)
                {
                    var prevPrevTextNode = prevTextNode.PreviousNode as XText;
                    prevTextNode.Remove();
                    prevTextNode = prevPrevTextNode;
                }

                xobjAnnotation.Remove();
            }
        }

        /// <summary>
        /// Emits the XML for a <see cref="SlicerLayout" /> collection property.
        /// </summary>
        private void SlicerLayout_EmitCollectionClearXml()
        {
            // Detaches and unbinds the SlicerLayout wrapper.
            if (SlicerLayout.BoundXObject != null && SlicerLayout.BoundXObject.XObject != null && ((XElement)SlicerLayout.BoundXObject.XObject).Parent != null)
            {
                ((XElement)SlicerLayout.BoundXObject.XObject).Remove();
                SlicerLayout.BoundXObject = null;
            }
        }

        /// <summary>
        /// Emits the XML for a <see cref="SlicerLayout" /> collection property.
        /// </summary>
        /// <param name="oldIndex">The old index of the <see cref="SlicerLayout" /> collection property.</param>
        /// <param name="newIndex">The new index of the <see cref="SlicerLayout" /> collection property.</param>
        private void SlicerLayout_EmitCollectionMoveXml(int oldIndex, int newIndex)
        {
        }

        /// <summary>
        /// Emits the XML for a <see cref="SlicerLayout" /> collection property.
        /// </summary>
        /// <param name="index">The index of the <see cref="SlicerLayout" /> collection property to emit the XML for.</param>
        private void SlicerLayout_EmitCollectionReplaceXml(int index)
        {
            // Replaces the slicer element at index with the item's renamed bound element.
            var xobjAnnotation = XmlEmitter.GetTargetCollectionXElement(SlicerLayout, index, true);
            var childItem = SlicerLayout[index];
            var name = XName.Get("SlicerLayout", "http://schemas.ixvatro.com/VividCubeModel.xsd");
            childItem.ParentItem = this;
            var childXObject = XmlEmitter.ChangeXObjectName(childItem.BoundXObject.XObject, name);
            childItem.BoundXObject = new XObjectMapping(childXObject, "SlicerLayout");

            xobjAnnotation.ReplaceWith(childXObject);
        }

        /// <summary>
        /// Emits the XML for a <see cref="ValuesLayout" /> collection property.
        /// </summary>
        /// <param name="index">The index of the <see cref="ValuesLayout" /> collection property to emit the XML for.</param>
        /// <param name="bimlFileManager">The <see cref="BimlFileManager" /> to emit XML to.</param>
        private void ValuesLayout_EmitCollectionAddXml(int index, BimlFileManager bimlFileManager)
        {
            // Same add path for value items.
            var xobjAnnotation = XmlEmitter.GetTargetCollectionXElement(ValuesLayout, index);
            var childItem = ValuesLayout[index];
            // Value child elements are named ValuesLayout in the model namespace.
            var name = XName.Get("ValuesLayout", "http://schemas.ixvatro.com/VividCubeModel.xsd");
            childItem.ParentItem = this;
            XObject childXObject = null;
            // A bound measure's element is reused under the ValuesLayout name.
            if (childItem.BoundXObject.XObject != null)
            {
                childXObject = XmlEmitter.ChangeXObjectName(childItem.BoundXObject.XObject, name);
                if (bimlFileManager != null)
                if (bimlFileManager != null)
                {
                    if (bimlFileManager.IsInChangeNodeType && childXObject.Parent != null)
                    {
                        ((XElement)childXObject).Remove();
                    }
                }
            }
            else
            {
                // An unbound measure gets a new element.
                childXObject = new XElement(childItem.GetXObjectName());
            }

            childItem.BoundXObject = new XObjectMapping(childXObject, "ValuesLayout");

            if (bimlFileManager != null)
            if (bimlFileManager != null)
            {
                // In multi-file emission, a measure with no BimlFile is passed to the manager.
                if (!bimlFileManager.EmitSingleFile && childItem.BimlFile == null)
                {
                    bimlFileManager.AddRootNodeBimlFile(childItem);
                    return;
                }
            }

            // Without an anchor, the measure is appended to the bound ValuesLayout wrapper.
            if (xobjAnnotation == null && ValuesLayout.BoundXObject.XObject != null)
            {
                var collectionElement = ValuesLayout.BoundXObject.XObject as XElement;
                bool usesTabSpacing = XmlEmitter.UsesTabSpacing(collectionElement);
                var leftPadding = (collectionElement.Nodes().Count() > 0) ? (usesTabSpacing ? new XText("\t") : new XText("    ")) : XmlEmitter.GetLeftPadding(collectionElement, 1, true, usesTabSpacing);
                var rightPadding = XmlEmitter.GetLeftPadding(collectionElement, 0, true, usesTabSpacing);

                if (leftPadding != null && rightPadding != null)
                {
                    collectionElement.Add(leftPadding, childXObject, rightPadding);
                }
                else
                {
                    collectionElement.Add(childXObject);
                }
            }
            else if (xobjAnnotation != null)
            {
                // Before the anchor at index 0, after it otherwise.
                if (index == 0)
                {
                    xobjAnnotation.AddBeforeSelf(childXObject);
                }
                else
                {
                    var padding = XmlEmitter.GetLeftPadding(xobjAnnotation, 0, true);

                    if (padding != null)
                    {
                        xobjAnnotation.AddAfterSelf(padding, childXObject);
                    }
                    else
                    {
                        xobjAnnotation.AddAfterSelf(new XText(Environment.NewLine), childXObject);
                    }
                }
            }
        }

        /// <summary>
        /// Emits the XML for a <see cref="ValuesLayout" /> collection property.
        /// </summary>
        /// <param name="startingIndex">The index of the first <see cref="ValuesLayout" /> collection property to emit the XML for.</param>
        /// <param name="count">The number of <see cref="ValuesLayout" /> collection properties to emit the XML for.</param>
        /// <param name="bimlFileManager">The <see cref="BimlFileManager" /> to emit XML to.</param>
        private void ValuesLayout_EmitCollectionAddWithWrapperXml(int startingIndex, int count, BimlFileManager bimlFileManager, bool buildFromScratch)
        {
            XElement wrapperXmlElement = null;
            // A ValuesLayout wrapper is created only for a full, non-empty, unbound collection.
            if (ValuesLayout.BoundXObject == null || ValuesLayout.BoundXObject.XObject == null)
            {
                if (ValuesLayout.Count == count && count > 0)
                {
                    wrapperXmlElement = XmlEmitter.CreateCollectionXmlElement(ValuesLayout, "ValuesLayout", "http://schemas.ixvatro.com/VividCubeModel.xsd");
                }
            }
            else if (buildFromScratch && ValuesLayout.BoundXObject != null && ValuesLayout.BoundXObject.XObject != null)
            {
                ((XElement)ValuesLayout.BoundXObject.XObject).RemoveAll();
            }

            if (wrapperXmlElement != null)
            {
                // The wrapper is added to this node's element.
                var parentElement = (XElement)BoundXObject.XObject;
                bool usesTabSpacing = XmlEmitter.UsesTabSpacing(parentElement);
                XText leftPadding = null;
                if (parentElement.Nodes().Count() > 0)
                {
                    leftPadding = usesTabSpacing ? new XText("\t") : new XText("    ");
                }
                else
                {
                    leftPadding = XmlEmitter.GetLeftPadding(parentElement, 1, true, usesTabSpacing);
                }

                var rightPadding = XmlEmitter.GetLeftPadding(parentElement, 0, true, usesTabSpacing);
                if (leftPadding != null && rightPadding != null)
                {
                    parentElement.Add(leftPadding, wrapperXmlElement, rightPadding);
                }
                else
                {
                    parentElement.Add(wrapperXmlElement);
                }
            }

            // Measure elements are emitted in order.
            for (int i = 0; i < count; i++)
            {
                this.ValuesLayout_EmitCollectionAddXml(startingIndex + i, bimlFileManager);
            }
        }

        /// <summary>
        /// Emits the XML for a <see cref="ValuesLayout" /> collection property.
        /// </summary>
        /// <param name="index">The index of the <see cref="ValuesLayout" /> collection property to emit the XML for.</param>
        /// <param name="action">The action to emit XML for.</param>
        private void ValuesLayout_EmitCollectionRemoveXml(int index, AstEngineCollectionAction action)
        {
            // Removes the measure element at the old index, with its leading whitespace.
            var xobjAnnotation = XmlEmitter.GetTargetCollectionXElement(ValuesLayout, action.OldStartingIndex + index, true);

            if (xobjAnnotation != null)
            {
                var prevTextNode = xobjAnnotation.PreviousNode as XText;
                while (prevTextNode != null && prevTextNode.ToString().Trim().Length == 0)
                {
                    var prevPrevTextNode = prevTextNode.PreviousNode as XText;
                    prevTextNode.Remove();
                    prevTextNode = prevPrevTextNode;
                }

                xobjAnnotation.Remove();
            }
        }

        /// <summary>
        /// Emits the XML for a <see cref="ValuesLayout" /> collection property.
        /// </summary>
        private void ValuesLayout_EmitCollectionClearXml()
        {
            // Detaches and unbinds the ValuesLayout wrapper.
            if (ValuesLayout.BoundXObject != null && ValuesLayout.BoundXObject.XObject != null && ((XElement)ValuesLayout.BoundXObject.XObject).Parent != null)
            {
                ((XElement)ValuesLayout.BoundXObject.XObject).Remove();
                ValuesLayout.BoundXObject = null;
            }
        }

        /// <summary>
        /// Emits the XML for a <see cref="ValuesLayout" /> collection property.
        /// </summary>
        /// <param name="oldIndex">The old index of the <see cref="ValuesLayout" /> collection property.</param>
        /// <param name="newIndex">The new index of the <see cref="ValuesLayout" /> collection property.</param>
        private void ValuesLayout_EmitCollectionMoveXml(int oldIndex, int newIndex)
        {
        }

        /// <summary>
        /// Emits the XML for a <see cref="ValuesLayout" /> collection property.
        /// </summary>
        /// <param name="index">The index of the <see cref="ValuesLayout" /> collection property to emit the XML for.</param>
        private void ValuesLayout_EmitCollectionReplaceXml(int index)
        {
            // Replaces the measure element at index with the item's renamed bound element.
            var xobjAnnotation = XmlEmitter.GetTargetCollectionXElement(ValuesLayout, index, true);
            var childItem = ValuesLayout[index];
            var name = XName.Get("ValuesLayout", "http://schemas.ixvatro.com/VividCubeModel.xsd");
            childItem.ParentItem = this;
            var childXObject = XmlEmitter.ChangeXObjectName(childItem.BoundXObject.XObject, name);
            childItem.BoundXObject = new XObjectMapping(childXObject, "ValuesLayout");

            xobjAnnotation.ReplaceWith(childXObject);
        }

        /// <summary>
        /// Emits the XML for the <see cref="Name" /> property.
        /// </summary>
        private void Name_EmitSingletonXml()
        {
            // Does nothing when this node has no element yet.
            var parentElement = BoundXObject.XObject as XElement;
            if (parentElement != null)
            {
                // A null Name removes the attribute, whether or not the name was set explicitly.
                if (Name == null)
                {
                    var attribute = parentElement.Attribute(XName.Get("Name"));
                    if (attribute != null)
                    {
                        attribute.Remove();
                    }
                }
                else
                {
                    XName attributeName = XName.Get("Name");
                    // A non-null name is written only after an event-raising assignment. A name
                    // stored while events were disabled is left out of the XML.
                    if (_isNameExplicitlySet)
                    {
                        parentElement.SetAttributeValue(attributeName, Name == null ? string.Empty : Name.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Emits the XML for a <see cref="AllFields" /> collection property.
        /// </summary>
        /// <param name="index">The index of the <see cref="AllFields" /> collection property to emit the XML for.</param>
        /// <param name="bimlFileManager">The <see cref="BimlFileManager" /> to emit XML to.</param>
        private void AllFields_EmitCollectionAddXml(int index, BimlFileManager bimlFileManager)
        {
            // Same add path as the regions, applied to AllFields.
            var xobjAnnotation = XmlEmitter.GetTargetCollectionXElement(AllFields, index);
            var childItem = AllFields[index];
            // No fixed element name is set for field children. The name stays null when it is
            // passed to ChangeXObjectName.
            XName name = null;
            childItem.ParentItem = this;
            XObject childXObject = null;
            if (childItem.BoundXObject.XObject != null)
            {
                childXObject = XmlEmitter.ChangeXObjectName(childItem.BoundXObject.XObject, name);
                if (bimlFileManager != null)
                if (bimlFileManager != null)
                {
                    if (bimlFileManager.IsInChangeNodeType && childXObject.Parent != null)
                    {
                        ((XElement)childXObject).Remove();
                    }
                }
            }
            else
            {
                childXObject = new XElement(childItem.GetXObjectName());
            }

            // The binding records the AllFields property name with the element.
            childItem.BoundXObject = new XObjectMapping(childXObject, "AllFields");

            if (bimlFileManager != null)
            if (bimlFileManager != null)
            {
                // In multi-file emission, a field with no BimlFile goes to the manager.
                if (!bimlFileManager.EmitSingleFile && childItem.BimlFile == null)
                {
                    bimlFileManager.AddRootNodeBimlFile(childItem);
                    return;
                }
            }

            // Without an anchor, the field is appended to the bound AllFields wrapper.
            if (xobjAnnotation == null && AllFields.BoundXObject.XObject != null)
            {
                var collectionElement = AllFields.BoundXObject.XObject as XElement;
                bool usesTabSpacing = XmlEmitter.UsesTabSpacing(collectionElement);
                var leftPadding = (collectionElement.Nodes().Count() > 0) ? (usesTabSpacing ? new XText("\t") : new XText("    ")) : XmlEmitter.GetLeftPadding(collectionElement, 1, true, usesTabSpacing);
                var rightPadding = XmlEmitter.GetLeftPadding(collectionElement, 0, true, usesTabSpacing);

                if (leftPadding != null && rightPadding != null)
                {
                    collectionElement.Add(leftPadding, childXObject, rightPadding);
                }
                else
                {
                    collectionElement.Add(childXObject);
                }
            }
            else if (xobjAnnotation != null)
            {
                // Before the anchor at index 0, after it otherwise.
                if (index == 0)
                {
                    xobjAnnotation.AddBeforeSelf(childXObject);
                }
                else
                {
                    var padding = XmlEmitter.GetLeftPadding(xobjAnnotation, 0, true);

                    if (padding != null)
                    {
                        xobjAnnotation.AddAfterSelf(padding, childXObject);
                    }
                    else
                    {
                        xobjAnnotation.AddAfterSelf(new XText(Environment.NewLine), childXObject);
                    }
                }
            }
        }

        /// <summary>
        /// Emits the XML for a <see cref="AllFields" /> collection property.
        /// </summary>
        /// <param name="startingIndex">The index of the first <see cref="AllFields" /> collection property to emit the XML for.</param>
        /// <param name="count">The number of <see cref="AllFields" /> collection properties to emit the XML for.</param>
        /// <param name="bimlFileManager">The <see cref="BimlFileManager" /> to emit XML to.</param>
        private void AllFields_EmitCollectionAddWithWrapperXml(int startingIndex, int count, BimlFileManager bimlFileManager, bool buildFromScratch)
        {
            XElement wrapperXmlElement = null;
            // An AllFields wrapper is created only for a full, non-empty, unbound collection.
            if (AllFields.BoundXObject == null || AllFields.BoundXObject.XObject == null)
            {
                if (AllFields.Count == count && count > 0)
                {
                    wrapperXmlElement = XmlEmitter.CreateCollectionXmlElement(AllFields, "AllFields", "http://schemas.ixvatro.com/VividCubeModel.xsd");
                }
            }
            else if (buildFromScratch && AllFields.BoundXObject != null && AllFields.BoundXObject.XObject != null)
            {
                ((XElement)AllFields.BoundXObject.XObject).RemoveAll();
            }

            if (wrapperXmlElement != null)
            {
                var parentElement = (XElement)BoundXObject.XObject;
                bool usesTabSpacing = XmlEmitter.UsesTabSpacing(parentElement);
                XText leftPadding = null;
                if (parentElement.Nodes().Count() > 0)
                {
                    leftPadding = usesTabSpacing ? new XText("\t") : new XText("    ");
                }
                else
                {
                    leftPadding = XmlEmitter.GetLeftPadding(parentElement, 1, true, usesTabSpacing);
                }

                var rightPadding = XmlEmitter.GetLeftPadding(parentElement, 0, true, usesTabSpacing);
                if (leftPadding != null && rightPadding != null)
                {
                    parentElement.Add(leftPadding, wrapperXmlElement, rightPadding);
                }
                else
                {
                    parentElement.Add(wrapperXmlElement);
                }
            }

            // Field elements are emitted in order.
            for (int i = 0; i < count; i++)
            {
                this.AllFields_EmitCollectionAddXml(startingIndex + i, bimlFileManager);
            }
        }

        /// <summary>
        /// Emits the XML for a <see cref="AllFields" /> collection property.
        /// </summary>
        /// <param name="index">The index of the <see cref="AllFields" /> collection property to emit the XML for.</param>
        /// <param name="action">The action to emit XML for.</param>
        private void AllFields_EmitCollectionRemoveXml(int index, AstEngineCollectionAction action)
        {
            // Removes the field element at the old index, with its leading whitespace.
            var xobjAnnotation = XmlEmitter.GetTargetCollectionXElement(AllFields, action.OldStartingIndex + index, true);

            if (xobjAnnotation != null)
            {
                var prevTextNode = xobjAnnotation.PreviousNode as XText;
                while (prevTextNode != null && prevTextNode.ToString().Trim().Length == 0)
                {
                    var prevPrevTextNode = prevTextNode.PreviousNode as XText;
                    prevTextNode.Remove();
                    prevTextNode = prevPrevTextNode;
                }

                xobjAnnotation.Remove();
            }
        }

        /// <summary>
        /// Emits the XML for a <see cref="AllFields" /> collection property.
        /// </summary>
        private void AllFields_EmitCollectionClearXml()
        {
            // Detaches and unbinds the AllFields wrapper.
            if (AllFields.BoundXObject != null && AllFields.BoundXObject.XObject != null && ((XElement)AllFields.BoundXObject.XObject).Parent != null)
            {
                ((XElement)AllFields.BoundXObject.XObject).Remove();
                AllFields.BoundXObject = null;
            }
        }

        /// <summary>
        /// Emits the XML for a <see cref="AllFields" /> collection property.
        /// </summary>
        /// <param name="oldIndex">The old index of the <see cref="AllFields" /> collection property.</param>
        /// <param name="newIndex">The new index of the <see cref="AllFields" /> collection property.</param>
        private void AllFields_EmitCollectionMoveXml(int oldIndex, int newIndex)
        {
        }

        /// <summary>
        /// Emits the XML for a <see cref="AllFields" /> collection property.
        /// </summary>
        /// <param name="index">The index of the <see cref="AllFields" /> collection property to emit the XML for.</param>
        private void AllFields_EmitCollectionReplaceXml(int index)
        {
            var xobjAnnotation = XmlEmitter.GetTargetCollectionXElement(AllFields, index, true);
            var childItem = AllFields[index];
            // As in the add path, the name passed on is null for field elements.
            XName name = null;
            childItem.ParentItem = this;
            var childXObject = XmlEmitter.ChangeXObjectName(childItem.BoundXObject.XObject, name);
            childItem.BoundXObject = new XObjectMapping(childXObject, "AllFields");

            xobjAnnotation.ReplaceWith(childXObject);
        }

        /// <summary>
        /// Removes an XObject collection from its source file.
        /// </summary>
        /// <param name="collection">The IXObjectMapping collection to remove from its source file.</param>
        private void RemoveCollectionXmlElement(IXObjectMappingProvider collection)
        {
            // Deletes a collection's wrapper element and unbinds the collection, so the next add
            // must build a new wrapper.
            if (collection.BoundXObject != null)
            {
                var collectionElement = collection.BoundXObject.XObject as XElement;
                if (collectionElement != null)
                {
                    var prevTextNode = collectionElement.PreviousNode as XText;
                    // Removes every text node directly before the wrapper, whatever its content,
                    // back to the previous non-text node.
                    while (prevTextNode != null)
                    {
                        var prevPrevTextNode = prevTextNode.PreviousNode as XText;
                        prevTextNode.Remove();
                        prevTextNode = prevPrevTextNode;
                    }

                    collectionElement.Remove();
                    collection.BoundXObject = null;
                }
            }
        }

        #endregion
        #endregion

        /// <summary>
        /// Initializes the <see cref="AstNode" />'s collection properties.
        /// </summary>
        private void InitializeAstNode()
        {
            // References starts empty. Reference and Unreference keep ReferenceCount equal to its
            // size.
            References = new HashSet<FrameworkItemReference>();
            // The symbol table belongs to this node, and Duplicate asks it for the
            // source-to-duplicate mappings.
            this.SymbolTable = new SymbolTable(this);

            // ParentItem makes the items children of this node. PropertyChangeNotificationTarget
            // and PropertyName send each collection's change notices to
            // NotifyCollectionPropertyChanged under that exact name.
            _rowLayout = new VulcanCollection<DimensionItemCache>() { ParentItem = this, PropertyChangeNotificationTarget = this, PropertyName = "RowLayout" };
            _columnLayout = new VulcanCollection<DimensionItemCache>() { ParentItem = this, PropertyChangeNotificationTarget = this, PropertyName = "ColumnLayout" };
            _filterLayout = new VulcanCollection<DimensionItemCache>() { ParentItem = this, PropertyChangeNotificationTarget = this, PropertyName = "FilterLayout" };
            _slicerLayout = new VulcanCollection<DimensionItemCache>() { ParentItem = this, PropertyChangeNotificationTarget = this, PropertyName = "SlicerLayout" };
            _valuesLayout = new VulcanCollection<MeasureCache>() { ParentItem = this, PropertyChangeNotificationTarget = this, PropertyName = "ValuesLayout" };
            _allFields = new VulcanCollection<CubeItemCache>() { ParentItem = this, PropertyChangeNotificationTarget = this, PropertyName = "AllFields" };

        }

        /// <summary>
        /// Validates the <see cref="AstNode" />.
        /// </summary>
        /// <param name="validationReporter">An instance of a <see cref="ValidationReporter" /> used to report validation results.</param>
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
        }

        /// <summary>
        /// Iterates through the <see cref="DefinedAstNodes" />; should be overriden only by <see cref="AstNode" />'s with collection properties.
        /// </summary>
        /// <returns>An array of <see cref="IFrameworkItem" />.</returns>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Returns a new flat list: the base's nodes first, then the items of each collection
            // in declaration order.
            VulcanCollection<IFrameworkItem> nodes = new VulcanCollection<IFrameworkItem>();
            nodes.AddRange(base.DefinedAstNodes());

            // The fields stay null until InitializeAstNode runs after the base constructor, so
            // these checks keep an earlier call from failing.
            if (_rowLayout != null)
            {
                foreach (var item in _rowLayout)
                {
                    nodes.Add(item);
                }
            }

            if (_columnLayout != null)
            {
                foreach (var item in _columnLayout)
                {
                    nodes.Add(item);
                }
            }

            if (_filterLayout != null)
            {
                foreach (var item in _filterLayout)
                {
                    nodes.Add(item);
                }
            }

            if (_slicerLayout != null)
            {
                foreach (var item in _slicerLayout)
                {
                    nodes.Add(item);
                }
            }

            if (_valuesLayout != null)
            {
                foreach (var item in _valuesLayout)
                {
                    nodes.Add(item);
                }
            }

            if (_allFields != null)
            {
                foreach (var item in _allFields)
                {
                    nodes.Add(item);
                }
            }

            return nodes;
        }

        /// <summary>
        /// Gets the XML Schema (XSD) name for the .NET object.
        /// </summary>
        /// <returns>The <see cref="XName" /> of the .NET object in the XSD.</returns>
        public override XName GetXObjectName()
        {
            // A node with no parent, or one not bound under a property name, gets the root name
            // TableLayoutXsd. Otherwise the base decides the name.
            if (ParentItem == null || BoundXObject.PropertyName == null) return XName.Get("TableLayoutXsd", "http://schemas.ixvatro.com/VividCubeModel.xsd");

            return base.GetXObjectName();
        }

        /// <summary>
        /// Gets the scope boundaries used when binding references of the <see cref="TableLayout" />.
        /// </summary>
        /// <returns>The binding scope boundaries.</returns>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // References bind within the single nearest scope boundary only. A null boundary is
            // still returned as a one-element list.
            return new List<IScopeBoundary>() { ScopeBoundary };
        }

        /// <summary>
        /// Duplicates the <see cref="TableLayout" /> under its current parent.
        /// </summary>
        /// <returns>The duplicated item.</returns>
        public override IFrameworkItem Duplicate()
        {
            // All Duplicate overloads end in the two-argument one. This overload keeps the current
            // parent.
            return Duplicate(ParentItem);
        }

        /// <summary>
        /// Duplicates the <see cref="TableLayout" /> under its current parent using the supplied mapping.
        /// </summary>
        /// <param name="duplicateMapping">The mapping from source items to their duplicates.</param>
        /// <returns>The duplicated item.</returns>
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return Duplicate(ParentItem, duplicateMapping);
        }

        /// <summary>
        /// Duplicates the <see cref="TableLayout" /> under the supplied parent.
        /// </summary>
        /// <param name="parentItem">The parent of the duplicate.</param>
        /// <returns>The duplicated item.</returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            // A new mapping is started when none is supplied.
            return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        /// <summary>
        /// Duplicates the <see cref="TableLayout" /> under the supplied parent using the supplied mapping.
        /// </summary>
        /// <param name="parentItem">The parent of the duplicate.</param>
        /// <param name="duplicateMapping">The mapping from source items to their duplicates.</param>
        /// <returns>The duplicated item.</returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The symbol table fills duplicateMapping with a target for this node. DuplicateInto
            // also needs an entry for every child and throws KeyNotFoundException if one is
            // missing.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            DuplicateInto(duplicateMapping[this], duplicateMapping);
            // Returns the mapped duplicate, not a newly created object.
            return duplicateMapping[this];
        }

        /// <summary>
        /// Copies the members of the <see cref="TableLayout" /> into a duplicate.
        /// </summary>
        /// <param name="targetItem">The duplicate to copy members into.</param>
        /// <param name="duplicateMapping">The mapping from source items to their duplicates.</param>
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base members are copied before the type check below.
            base.DuplicateInto(targetItem, duplicateMapping);
            // The target must be a TableLayout or a subclass. Null or any other type throws
            // ArgumentException after the base copy has already run.
            if (targetItem == null || !typeof(TableLayout).IsAssignableFrom(targetItem.GetType()))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            var target = (TableLayout)targetItem;

            foreach (var item in RowLayout)
            {
                // Each child's duplicate comes from the mapping. It is added to the target's
                // collection before the child's own members are copied into it.
                var duplicate = duplicateMapping[item];
                target.RowLayout.Add((DimensionItemCache)duplicate);
                item.DuplicateInto(duplicate, duplicateMapping);
            }

            // Columns are duplicated in order, so positions match the source.
            foreach (var item in ColumnLayout)
            {
                var duplicate = duplicateMapping[item];
                target.ColumnLayout.Add((DimensionItemCache)duplicate);
                item.DuplicateInto(duplicate, duplicateMapping);
            }

            foreach (var item in FilterLayout)
            {
                var duplicate = duplicateMapping[item];
                target.FilterLayout.Add((DimensionItemCache)duplicate);
                item.DuplicateInto(duplicate, duplicateMapping);
            }

            foreach (var item in SlicerLayout)
            {
                var duplicate = duplicateMapping[item];
                target.SlicerLayout.Add((DimensionItemCache)duplicate);
                item.DuplicateInto(duplicate, duplicateMapping);
            }

            // Value items are cast to MeasureCache when added to the target.
            foreach (var item in ValuesLayout)
            {
                var duplicate = duplicateMapping[item];
                target.ValuesLayout.Add((MeasureCache)duplicate);
                item.DuplicateInto(duplicate, duplicateMapping);
            }

            // Name goes through the target's setter, so it is subject to the target's read-only
            // check and raises events if it differs.
            target.Name = Name;

            // AllFields is duplicated last, after the name.
            foreach (var item in AllFields)
            {
                var duplicate = duplicateMapping[item];
                target.AllFields.Add((CubeItemCache)duplicate);
                item.DuplicateInto(duplicate, duplicateMapping);
            }
        }

        /// <summary>
        /// Creates an empty <see cref="TableLayout" /> bound to the same property name.
        /// </summary>
        /// <param name="parentItem">The parent of the new item.</param>
        /// <returns>The new empty item.</returns>
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Returns an empty node whose binding carries the same PropertyName, so GetXObjectName
            // resolves the element name as it does for this node.
            return new TableLayout(parentItem) { BoundXObject = { PropertyName = BoundXObject.PropertyName } };
        }
    }
}
