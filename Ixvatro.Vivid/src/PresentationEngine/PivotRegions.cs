/*
 * Keeps the pivot table's row, column and filter fields and the add-in's region view models
 * matching in both directions. ReverseSync reads the sheet's fields in order and rebuilds the
 * region from them. It groups runs of fields that form a constructed hierarchy, resolves the other
 * fields through the cube's symbol table and copies their filters and drilled-down members into
 * the caches. The reverse path runs when the region's items change, through PartialSync, and when
 * FullSync places items as page fields and pushes their visible items back. Several steps set
 * ManualUpdate and ScreenUpdating on the shared workbook and reset them in finally blocks
 * afterwards.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Ixvatro.ReportInterface;
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.Utility;
using Ixvatro.Vivid.ViewModel;
using Clipboard = System.Windows.Clipboard;
using MessageBox = System.Windows.Forms.MessageBox;
using Hierarchy = Ixvatro.Vivid.Model.HierarchyCache;
using DataGrid = System.Windows.Controls.DataGrid;
#endregion

namespace Ixvatro.Vivid.PresentationEngine
{
    /// <summary>
    /// Region whose items are view models over dimension caches; row, column and filter regions
    /// share this add and sync logic.
    /// </summary>
    public class DimensionItemRegion : PivotTableRegion<DimensionItemCacheViewModel>

    {
        public DimensionItemRegion(PivotTableLayoutBase layout, RegionType regionType)
            : base(layout, regionType)
        {
        }

        public override void ReverseSync(PivotFields rowOrColFields)
        {
            // The base pass runs first; everything below only adds to the region and filter state
            // that it leaves.
            base.ReverseSync(rowOrColFields);

            try
            {
                var layout = Layout as PivotTableLayout;
                if (layout == null)
                {
                    return;
                }

                // Keyed by the 1-based field position where a constructed hierarchy starts,
                // holding that position, its level count and the hierarchy itself.
                var constructedHierarchies = new Dictionary<int, Tuple<int, int, ConstructedHierarchyCache>>();

                if (layout.ConstructedHierarchies != null && layout.ConstructedHierarchies.Values != null)
                {
                    foreach (var constructedHierarchy in layout.ConstructedHierarchies.Values)
                    {
                        // Only the first matching run of fields is found for each constructed
                        // hierarchy, and -1 means it is not on this axis.
                        var position = this.PositionOfConstructedHierarchy(constructedHierarchy, rowOrColFields);

                        if (position != -1)
                        {
                            // Found the constructed hierarchy.
                            constructedHierarchies.Add(position, new Tuple<int, int, ConstructedHierarchyCache>(position, constructedHierarchy.Levels.Count, constructedHierarchy));
                        }
                    }
                }

                if (rowOrColFields != null)
                {
                    // PivotFields is indexed from 1, so the loop runs from 1 to Count inclusive.
                    for (int i = 1; i <= rowOrColFields.Count; i++)
                    {
                        var pivotField = rowOrColFields[i];

                        if (constructedHierarchies.TryGetValue(i, out var constructedHierarchy))
                        {
                            // Skips the remaining fields that belong to the constructed hierarchy.
                            // For example, a 3-level hierarchy found at position 2 sets i to 4,
                            // and the loop increment then resumes at field 5.
                            i += constructedHierarchy.Item2 - 1;
                            AddDimensionItemToOverlay(layout, pivotField, constructedHierarchy.Item3);
                        }
                        else if (pivotField.SourceName.Equals(Helper.SigmaSourceName)) // Special Column or Measures
                        {
                            // A fresh SigmaCache named "Values" stands for the values field, and
                            // it is added at the field's own position.
                            SigmaCache sigmaCache = new SigmaCache("Values", Layout.PivotTableManager.CubeCache.CubeCache);
                            this.AddDimensionToRowsOrColumns(sigmaCache, int.Parse(pivotField.Position.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            try
                            {
                                // The name is looked up first by the cube field name and then by
                                // the source name. A field that matches neither is skipped without
                                // touching the region.
                                DimensionItemCache dimension = Layout.PivotTableManager.CubeCache.CubeCache.SymbolTable[typeof(DimensionItemCache), pivotField.CubeField.Name] as DimensionItemCache;

                                if (dimension == null)
                                {
                                    dimension = Layout.PivotTableManager.CubeCache.CubeCache.SymbolTable[typeof(DimensionItemCache), pivotField.SourceName] as DimensionItemCache;

                                    if (dimension == null)
                                    {
                                        continue;
                                    }
                                }

                                AddDimensionItemToOverlay(layout, pivotField, dimension);
                            }
                            catch (Exception)
                            {  //Its a Calculated Column.  No need to add to viewmodel.
                            }
                        }
                    }
                }
            }
            finally
            {
                // Cleared even when a step above throws, so the region is never left flagged as
                // being in reverse sync.
                InReverseSync = false;
            }
        }

        /// <summary>
        /// For user-hierarchy fields the level is marked active before the cache is placed, and
        /// filters are read only when the layout is not in a reentrant values pass.
        /// </summary>
        private void AddDimensionItemToOverlay(PivotTableLayout layout, PivotField pivotField, DimensionItemCache dimension)
        {
            bool isUserHierarchy = Helper.IsFieldPartOfUserHierarchy(pivotField);

            if (isUserHierarchy)
            {
                MakeLevelActiveInHierarchyIfNotHidden(pivotField, dimension);
            }

            // Add attribute to layout.
            bool addedDimension = this.AddDimensionToRowsOrColumns(dimension, pivotField.CubeField.Position);

            if (!layout.InReentrantSigma)
            {
                HandleFiltersAndDrilledDownMembers(pivotField, dimension, isUserHierarchy, addedDimension);
            }
        }

        private static void HandleFiltersAndDrilledDownMembers(PivotField pivotField, DimensionItemCache dimension, bool isUserHierarchy,
            bool addedDimension)
        {
            // Several fields of one hierarchy resolve to the same cache. Only the call that first
            // adds it clears its old filters and drill-downs, so later levels of the same
            // hierarchy add to the state instead of wiping it.
            if (addedDimension)
            {
                // Make sure these don't have anything in them.
                dimension.VisibleItems.Clear();

                if (dimension is HierarchyCache asHierarchy)
                {
                    asHierarchy.ClearDrilledDownMembers();
                }
            }

            DimensionItemRegion.SyncFiltersOnDimension(dimension, pivotField);
            if (isUserHierarchy)
            {
                DimensionItemRegion.PopulateDrilledDownMembers(pivotField, dimension);
            }
        }

        /// <summary>
        /// The static flag is saved and set for the length of the core update, then put back to its
        /// earlier value so that nested calls see the right state.
        /// </summary>
        protected override void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            PivotTableLayout layout = Layout as PivotTableLayout;

            if (layout == null)
            {
                return;
            }

            bool originalCheck = PivotTableLayout.IsRowColumnChangedOnStack;
            // RI pops up errors when we drag this stuff around.
            PivotTableLayout.IsRowColumnChangedOnStack = true;
            try
            {
                Items_CollectionChangedCore(e);
            }
            finally
            {
                PivotTableLayout.IsRowColumnChangedOnStack = originalCheck;
            }
        }

        protected void Items_CollectionChangedCore(NotifyCollectionChangedEventArgs e)
        {
            PivotTableLayout layout = Layout as PivotTableLayout;

            if (layout == null)
            {
                return;
            }

            // With deferred layout on, the pivot table is not written to; only the measure change
            // notification is raised.
            if (!layout.IsDeferLayoutOn)
            {
                try
                {
                    this.PartialSync();

                    if (Layout != null && Layout.PivotTableManager != null &&
                        Layout.PivotTableManager.CubeCache != null)
                    {
                        Layout.PivotTableManager.CubeCache.ChangeNotifyDimensions();
                    }
                }
                finally
                {
                    // Always runs after a sync attempt so the pivot table and the screen resume
                    // updating even if PartialSync throws.
                    Layout.PivotTableManager.PivotTableExcel.ManualUpdate = false;

                    // Helps with debugging - When ScreenUpdating is false, it makes it much harder to debug.
                    if (!VividGlobals.VividAddIn.ApplicationInterface.ScreenUpdating){
                        VividGlobals.VividAddIn.ApplicationInterface.ScreenUpdating = true;
                    }
                }
            }
            else
            {
                Layout.PivotTableManager.CubeCache.ChangeNotifyMeasures();
            }
        }

        /// <summary>
        /// Records which members of the field's level are drilled down; a plain attribute cache has
        /// no levels, so nothing is recorded for it.
        /// </summary>
        protected static void PopulateDrilledDownMembers(PivotField pivotField, DimensionItemCache dimensionItemCache)
        {
            HierarchyCache hierarchyCache = dimensionItemCache as HierarchyCache;

            if (hierarchyCache == null)
            {
                return;
            }

            // The level is found by the pivot field's name.
            LevelCache levelCache = hierarchyCache.GetLevelCache(pivotField.Name);

            foreach (PivotItem pivotItem in pivotField.PivotItems())
            {
                if (pivotItem.DrilledDown)
                {
                    levelCache.DrilledDownMembers.Add(pivotItem.Name);
                }
            }
        }

        /// <summary>
        /// Copies the field's current filter from the sheet into the cache: hierarchies get
        /// per-level visible items, and other caches get either a multi-select list or a single
        /// current page.
        /// </summary>
        protected static void SyncFiltersOnDimension(DimensionItemCache dimension, PivotField field)
        {
            var hashSet = new HashSet<string>();

            // Without an array of visible items there is nothing to copy, and the cache is left as
            // it is.
            if (!(field.VisibleItemsList is Array itemList))
            {
                return;
            }
            try
            {
                foreach (string item in itemList)
                {
                    hashSet.Add(item);
                }
                if (dimension is HierarchyCache hierarchy)
                {
                    DimensionItemRegion.SyncFiltersOnDimensionForHierarchy(field, itemList, hierarchy);
                }
                else
                {
                    // Does dimension support multiple selection in the filter.
                    bool isDimensionMultiSelect = false;
                    try
                    {
                        // If reading the multi-select flag throws, any non-empty name in the list
                        // is taken to mean multi-select.
                        isDimensionMultiSelect = field.EnableMultiplePageItems;
                    }
                    catch (Exception)
                    {
                        // See "Currency Codes"[Destination Currency Code]
                        // Doesn't have ability to multi select yet we have more than one name in the filter.
                        foreach (string item in itemList)
                        {
                            if (!string.IsNullOrEmpty(item))
                            {
                                isDimensionMultiSelect = true;
                            }
                        }
                    }
                    if (isDimensionMultiSelect)
                    {
                        dimension.EnableMultiplePageItems = true;
                        foreach (string item in itemList)
                        {
                            if (!string.IsNullOrEmpty(item))
                            {
                                // Empty names are skipped; the list is added without a duplicate
                                // check.
                                dimension.VisibleItems.Add(item);
                            }
                        }
                    }
                    else
                    {
                        dimension.EnableMultiplePageItems = false;
                        dimension.CurrentPageName = field.CurrentPageName;
                    }
                }
            }
            catch (Exception) { } // sometimes items can spark errors
        }

        /// <summary>
        /// A readable, non-null current page means single-select: the page is stored, the level's
        /// visible list is emptied and the method returns. If reading the page throws or gives
        /// null, the visible items list is used instead.
        /// </summary>
        protected static void SyncFiltersOnDimensionForHierarchy(PivotField field, Array itemList, HierarchyCache hierarchy)
        {
            try
            {
                var c = field.CurrentPageName;
                if (c != null)
                {
                    hierarchy.EnableMultiplePageItems = false;
                    hierarchy.CurrentPageName = field.CurrentPageName;
                    var levelCacheOfHierarchyOfPageItem = hierarchy.GetLevelCache(field.Name);
                    levelCacheOfHierarchyOfPageItem.VisibleLevelItems.Clear();

                    return;
                }
            }
            catch (Exception)
            {
                
            }

            // The level's list is rebuilt from scratch, dropping empty and repeated names. For
            // example, ["A", "", "A", "B"] becomes ["A", "B"].
            var levelCacheOfHierarchy = hierarchy.GetLevelCache(field.Name);

            levelCacheOfHierarchy.VisibleLevelItems.Clear();

            foreach (string item in itemList)
            {
                if (!(string.IsNullOrEmpty(item) ||
                      levelCacheOfHierarchy.VisibleLevelItems.Contains(item)))
                {
                    levelCacheOfHierarchy.VisibleLevelItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Only a HierarchyCache that is not a ConstructedHierarchyCache, on a field that is not in
        /// the column area, gets its level marked active.
        /// </summary>
        protected static void MakeLevelActiveInHierarchyIfNotHidden(PivotField pivotField, DimensionItemCache dimension)
        {
            HierarchyCache hierarchyCache = dimension as HierarchyCache;

            // Check to see which dimension it is from
            if (hierarchyCache == null)
            {
                return;
            }

            // If it is constructed then no need to check or do anything
            if (dimension is ConstructedHierarchyCache)
            {
                return;
            }

            // Fields on columns are left as they are
            if (pivotField.Orientation == PivotFieldOrientation.ColumnField)
            {
                return;
            }
            else
            {
                var levelCache = hierarchyCache.GetLevelCache(pivotField.Name);

                levelCache.IsActive = true;
            }
        }

        /// <summary>
        /// Returns true only when the cache was not already in the region. An existing item keeps
        /// its old PositionInOverlay and is not moved.
        /// </summary>
        protected bool AddDimensionToRowsOrColumns(DimensionItemCache dimension, int position)
        {
            bool addedNewDimension = false;

            if (Helper.Find(Items, dimension) == null)
            {
                dimension.PositionInOverlay = position;
                bool alreadyAdded = false;

                // Keeps Items ordered by PositionInOverlay by inserting before the first item with
                // a larger position. For example, with positions 1, 3 and 5, a cache at 4 goes in
                // at index 2.
                for (int j = 0; j < this.Items.Count; ++j)
                {
                    if (this.Items[j].PositionInOverlay > position)
                    {
                        AddViewModelItemToLayout(dimension, j);
                        alreadyAdded = true;
                        break;
                    }
                }

                if (!alreadyAdded)
                {
                    AddViewModelItemToLayout(dimension, -1); // Add item to the end of the collection.
                }

                addedNewDimension = true;
            }

            return addedNewDimension;
        }

        /// <summary>
        /// A position of -1 means append. The values cache always gets a new SigmaCacheViewModel,
        /// and the first type check that matches decides the view model for other caches.
        /// </summary>
        public override void AddViewModelItemToLayout(DimensionItemCache dimensionItem, int position)
        {
            if (position == -1)
            {
                position = this.Items.Count;
            }

            if (dimensionItem is SigmaCache sigmaCache)
            {
                this.Items.Insert(position, new SigmaCacheViewModel(sigmaCache, null, null));
                return;
            }

            // An existing tree view model with this name is reused, so that its drill-down and
            // visible-item state is kept.
            var viewModelOfTreeItem =
                Layout.PivotTableManager.CubeCache.FindInDimensionsChildren(dimensionItem.Name) as
                    DimensionItemCacheViewModel;

            if (viewModelOfTreeItem != null)
            {
                // Some attributes are too dynamic to create a new one and lose their drilldown and visibleitems.
                // If we didn't get anything then we can create a new one.
                this.Items.Insert(position, viewModelOfTreeItem);
                return;
            }

            if (dimensionItem is ConstructedHierarchyCache constructedHierarchyCache)
            {
                this.Items.Insert(position, new ConstructedHierarchyCacheViewModel(constructedHierarchyCache, null, null));
                return;
            }

            if (dimensionItem is HierarchyCache hierarchyCache)
            {
                this.Items.Insert(position, new HierarchyCacheViewModel(hierarchyCache, null, null));
                return;
            }

            if (dimensionItem is AttributeCache attributeCache)
            {
                this.Items.Insert(position, new AttributeCacheViewModel(attributeCache, null, null));
                return;
            }

            if (dimensionItem is DimensionCache dimensionCache)
            {
                this.Items.Insert(position, new DimensionCacheViewModel(dimensionCache, null, null));
                return;
            }

            if (dimensionItem is NamedDimensionSet namedDimensionSetCache)
            {
                this.Items.Insert(position, new NamedDimensionSetViewModel(namedDimensionSetCache, null, null));
                return;
            }

            // Reached only when no tree view model was found, so it always adds a generic view
            // model for any other cache type.
            if (viewModelOfTreeItem == null)
            {
                this.Items.Insert(position, new DimensionItemCacheViewModel(dimensionItem, null, null));
            }
        }

        /// <summary>
        /// Rebuilds this region from another region's view models. Each one is looked up by name in
        /// the current cube's symbol table, appended, and given the source's visible items.
        /// </summary>
        public override void CopyToMe(IEnumerable<DimensionItemCacheViewModel> collection)
        {
            {
                if (!(Layout is PivotTableLayout layout))
                {
                    return;
                }

                foreach (DimensionItemCacheViewModel viewModel in collection)
                {
                    try
                    {
                        //Sometimes while opening and closing Document collection can not be recreate.
                        if (layout.PivotTableManager.CubeCache == null)
                        {
                            // Tries once to create the cube cache before the lookup; if it is
                            // still missing, copying stops for all remaining items.
                            layout.PivotTableManager.InitializeCubeCacheAndViewModel();
                        }

                        // If we are copying then the collection should be just created.
                        if (layout.PivotTableManager.CubeCache == null)
                        {
                            break;
                        }

                        var dim = layout.PivotTableManager.CubeCache.CubeCache.SymbolTable[typeof(DimensionItemCache), viewModel.Name] as DimensionItemCache;

                        // hack - Measure have "Values Instead of name.
                        if ((dim == null) && viewModel.Name == "Values")
                        {
                            // A view model named "Values" with no symbol-table match is mapped to
                            // a new values cache.
                            dim = new SigmaCache("Values", layout.PivotTableManager.CubeCache.CubeCache);
                        }

                        this.AddViewModelItemToLayout(dim, -1);

                        // Passed by ref into the source cache's copy method, which fills in the
                        // visible items of the new cache.
                        viewModel.DimensionItemCache.CopyMyVisibleItems(ref dim);
                    }
                    catch (Exception)
                    {
                        // Ignore copying dimensions we can't get objects of.
                    }
                }
            }
        }

        /// <summary>
        /// Adds one member to the filter state of the attribute that owns it, then makes sure the
        /// attribute is in the region. Returns false when the layout is not a pivot table layout or
        /// no level could be found.
        /// </summary>
        public bool AddMemberToRegion(string memberName, LevelCache levelCache)
        {
            if (!(Layout is PivotTableLayout layout))
            {
                return false;
            }

            var dimension = layout.GetAttribute(memberName);

            switch (dimension)
            {
                case HierarchyCache _:
                {
                    if (levelCache == null)
                    {
                        // When no level is given, it is derived from the member's name.
                        levelCache = ((HierarchyCache) dimension).GetLevelCache(Helper.GetLevelWithHierarchyName(memberName));
                    }

                    if (levelCache != null)
                    {
                        // Level items are appended without a duplicate check, unlike the attribute
                        // branch below.
                        levelCache.VisibleLevelItems.Add(memberName);
                    }
                    else
                    {
                        MessageBox.Show("Unable to add member.  Reason unknown.", "Unable to add member", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
                    break;
                default:
                {
                    if (!dimension.VisibleItems.Contains(memberName))
                    {
                        dimension.VisibleItems.Add(memberName);
                    }
                }
                    break;
            }

            // Reuses the tree's view model when one exists so that the region and the tree share
            // state.
            var item = Layout.PivotTableManager.CubeCache.FindInDimensionsChildren(dimension.Name) as DimensionItemCacheViewModel ?? new DimensionItemCacheViewModel(dimension, null, null);

            if (!Items.Contains(item))
            {
                Items.Add(item);
            }
            else
            {
                try
                {
                    // The item is already in the region, so the new filter is pushed by syncing
                    // straight away, and the workbook update flags are reset afterwards.
                    PartialSync();
                }
                finally
                {
                    Layout.PivotTableManager.PivotTableExcel.ManualUpdate = false;
                    VividGlobals.VividAddIn.ApplicationInterface.ScreenUpdating = true;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes a cache's filter state onto the pivot table's cube field. Hierarchies are
        /// filtered per level, and other caches by a visible list or a single page.
        /// </summary>
        protected static void PopulateVisibleItemsIntoPivotTable(DimensionItemCache dimensionItemCache, CubeField cubeField)
        {
            if (dimensionItemCache is HierarchyCache hierarchyCache)
            {
                // If we are in single select mode, we need to not set the filters.
                // In single mode, there is always an item that is selected.  Because infrragistics just selects the
                // items in a single select if nothing was already selected and we do not want to override that behavior.
                // We check to see if there is a filter currently placed and if so, we respect it.
                if (!dimensionItemCache.EnableMultiplePageItems && !string.IsNullOrEmpty(dimensionItemCache.CurrentPageName))
                {
                    PivotTableRegion<DimensionItemCacheViewModel>.ChangeFieldVisibleItemsForCurrentPage(dimensionItemCache.CurrentPageName, cubeField);
                }

                // With one visible item, levels are walked from the top. Each empty level is set
                // to an empty page, and the first level that has items sets its first item as the
                // page and stops. For example, levels Year with none, Quarter with Q1, then Month:
                // Year is cleared, Quarter gets Q1, and Month is not touched.
                if (hierarchyCache.NumberOfVisibleItems == 1)
                {
                    foreach (LevelCache levelCache in hierarchyCache.Levels)
                    {
                        if (levelCache.VisibleLevelItems.Count == 0)
                        {
                            PivotTableRegion<DimensionItemCacheViewModel>.ChangeFieldVisibleItemsForCurrentPage(string.Empty,
                                cubeField, levelCache.Name);
                        }
                        else
                        {
                            PivotTableRegion<DimensionItemCacheViewModel>.ChangeFieldVisibleItemsForCurrentPage(levelCache.VisibleLevelItems[0],
                                cubeField);
                            break;
                        }
                    }
                }
                else
                {
                    // Otherwise every level, including empty ones, gets its full visible list.
                    foreach (LevelCache levelCache in hierarchyCache.Levels)
                    {
                        string[] itemList = new string[levelCache.VisibleLevelItems.Count];
                        int count = 0;
                        foreach (string levelItem in levelCache.VisibleLevelItems)
                        {
                            itemList[count++] = levelItem;
                        }

                        PivotTableManager.ChangeFieldVisibleItems(cubeField, itemList, levelCache.Name);
                    }
                }
            }
            else if (!dimensionItemCache.AllItemsVisible)
            {
                string[] itemList = new string[dimensionItemCache.VisibleItems.Count];
                int count = 0;
                foreach (string visibleItem in dimensionItemCache.VisibleItems)
                {
                    itemList[count++] = visibleItem;
                }

                // The list is built in every case but is written only for multi-select caches.
                if (dimensionItemCache.EnableMultiplePageItems)
                {
                    PivotTableManager.ChangeFieldVisibleItems(cubeField, itemList);
                }
            }
            else if (!dimensionItemCache.EnableMultiplePageItems && !string.IsNullOrEmpty(dimensionItemCache.CurrentPageName))
            {
                // A single-select cache with every item visible still gets its chosen page written
                // as a one-item list.
                PivotTableManager.ChangeFieldVisibleItems(cubeField, new string[] { dimensionItemCache.CurrentPageName });
            }
        }

        /// <summary>
        /// Returns the 1-based position where the hierarchy's levels first appear as consecutive
        /// fields, or -1 if they do not. A position whose check throws is skipped.
        /// </summary>
        public int PositionOfConstructedHierarchy(ConstructedHierarchyCache constructedHierarchy, PivotFields rowOrColFields)
        {
            if (rowOrColFields != null)
            {
                for (int i = 1; i <= rowOrColFields.Count; i++)
                {
                    try
                    {
                        if (CheckIfConstructedHierarchy(constructedHierarchy, rowOrColFields, i))
                        {
                            return i;
                        }
                    }
                    catch (Exception)
                    { }
                }
            }

            return -1;
        }

        public bool CheckIfConstructedHierarchy(ConstructedHierarchyCache constructedHierarchy, PivotFields pivotFields, int startPosition)
        {
            int levelCacheCounter = 0;

            // Compares up to Levels.Count fields starting at startPosition, but stops at the last
            // field. A run cut short by the end of the list, or a hierarchy with no levels, still
            // returns true.
            for (int count = startPosition; count < startPosition + constructedHierarchy.Levels.Count && count <= pivotFields.Count; count++)
            {
                PivotField item = pivotFields[count];

                CubeField cubeField = item.CubeField;

                // Any field that is not an attribute breaks the match.
                if (cubeField.CubeFieldSubtype != CubeFieldSubtype.CubeAttribute)
                {
                    return false;
                }

                if (cubeField.Name != constructedHierarchy.Levels[levelCacheCounter].Name)
                {
                    return false;
                }

                levelCacheCounter++;
            }

            return true;
        }
    }

    /// <summary>
    /// Region for the page (filter) area of the pivot table.
    /// </summary>
    public class FilterRegion : DimensionItemRegion
    {
        public FilterRegion(PivotTableLayoutBase layout)
            : base(layout, RegionType.Filter)
        {
        }

        public override PivotFields GetPivotFields()
        {
            var pivotTableExcel = Layout.PivotTableManager.PivotTableExcel;

            // Its sheet-side fields are the pivot table's page fields.
            return pivotTableExcel.GetPageFields;
        }

        public override void FullSync()
        {
            base.FullSync();

            var pivotTableExcel = Layout.PivotTableManager.PivotTableExcel;

            // Iterates over a copy because named sets are removed from Items during the loop.
            foreach (var viewModel in Items.ToList())
            {
                var dimensionCache = viewModel.DimensionItemCache;

                if (dimensionCache is NamedDimensionSet)
                {
                    MessageBox.Show("Can't move Named Set to the filter field.  Named set removed from pivot table.");
                    Helper.FindAndRemove(Items, dimensionCache);
                    continue;
                }

                // RI hack.
                pivotTableExcel.ManualUpdate = true;

                // Uses the cube name when there is one, and otherwise the bracketed non-unique
                // name. For example, NonUniqueName Region gives "[Region]".
                var dimensionCacheName = dimensionCache.NameInCube ?? string.Format(CultureInfo.CurrentCulture, @"[{0}]", dimensionCache.NonUniqueName);

                // Sync field.
                CubeField cubeField = null;

                try
                {
                    // If the lookup throws, cubeField stays null and this item is skipped without
                    // being moved.
                    cubeField = pivotTableExcel.CubeFields[dimensionCacheName];
                }
                catch (Exception)
                { // creates an exception in Excel 2007
                }

                if (cubeField != null)
                {
                    pivotTableExcel.ManualUpdate = true;
                    // Moves the field into the filter area before any filter values are written.
                    cubeField.Orientation = PivotFieldOrientation.PageField;

                    // RI hack.
                    pivotTableExcel.ManualUpdate = true;

                    try
                    {
                        // The field is fetched again after the move. If that fetch throws, the
                        // earlier object is still non-null and is the one that receives the
                        // filters.
                        cubeField = pivotTableExcel.CubeFields[dimensionCacheName];
                    }
                    catch (Exception)
                    {
                        // creates an exception in Excel 2007
                    }

                    if (cubeField != null)
                    {
                        PopulateVisibleItemsIntoPivotTable(dimensionCache, cubeField);
                    }
                }
            }
        }
    }
}
