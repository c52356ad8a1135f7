/*
 * Keeps a list of slicer descriptions for a pivot-table layout in step with two things: the
 * region's Items collection of cube hierarchies and attributes, and the slicers on the Excel pivot
 * table. When Items changes, Items_CollectionChanged rebuilds the list and expands each hierarchy
 * into one slicer per level. ReverseSync works the other way: it reads the Excel slicers into the
 * list and then adds or removes Items to match. PartialSync pushes the list to Excel by creating
 * missing slicers by name and deleting Excel slicers that are not listed. While a reverse sync or
 * another partial sync is running, PartialSync does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvatro.ReportInterface;
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.ViewModel;

namespace Ixvatro.Vivid.PresentationEngine
{
    /// <summary>
    /// A filter region whose contents are shown as slicers rather than pivot fields, which is why
    /// GetPivotFields returns null.
    /// </summary>
    public class SlicerRegion : FilterRegion
    {
        /// <summary>
        /// The list is created once and never replaced. Every pass clears and refills this same
        /// instance, so a caller holding the Slicers list sees each rebuild.
        /// </summary>
        private readonly List<Slicer> _slicers = new List<Slicer>();

        /// <summary>
        /// Copies each slicer already described in the layout into a new Slicer bound to the
        /// layout's Excel pivot table. If the layout, its slicer region, that region's slicer list
        /// or its manager is null, the region starts with no slicers.
        /// </summary>
        public SlicerRegion(PivotTableLayoutBase layout) : base(layout)
        {
            if (layout == null ||
                layout.SlicersRegion == null ||
                layout.SlicersRegion.Slicers == null ||
                layout.PivotTableManager == null)
                return;

            foreach (Slicer slicer in layout.SlicersRegion.Slicers)
            {
                Slicer newSlicer = new Slicer(slicer, layout.PivotTableManager.PivotTableExcel);
                Slicers.Add(newSlicer);
            }
        }

        public List<Slicer> Slicers => _slicers;

        /// <summary>
        /// Rebuilds Slicers from scratch on every change to Items, whatever kind of change it was.
        /// A hierarchy contributes one slicer per level rather than one for itself, and an
        /// attribute contributes one slicer. Any cache whose Name already equals a slicer's path
        /// name is skipped, so a level or attribute reached twice still yields one slicer. The base
        /// handler runs only after the list is complete.
        /// </summary>
        protected override void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Slicers.Clear();
            foreach (DimensionItemCacheViewModel item in Items)
            {
                HierarchyCacheViewModel hierarchy = item as HierarchyCacheViewModel;
                if (hierarchy != null)
                {
                    // add all levels as slicers instead of hierarchy slicers
                    foreach (LevelCache levelCache in hierarchy.HierarchyCache.Levels)
                    {
                        // Levels captioned "(All)" never get a slicer.
                        if (levelCache.Caption == "(All)") continue;
                        if (IsItemInSlicerList(levelCache))
                            continue;
                        Slicers.Add(new Slicer(levelCache));
                    }
                }
                else
                {
                    AttributeCacheViewModel attribute = item as AttributeCacheViewModel;
                    if (attribute != null && !IsItemInSlicerList(attribute.AttributeCache))
                        Slicers.Add(new Slicer(attribute.AttributeCache));
                }
            }

            base.Items_CollectionChanged(sender, e);
        }

        /// <summary>
        /// Is the cube item already included in the slicer region?
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool IsItemInSlicerList(CubeItemCache item)
        {
            // Compares the cube item's Name with each slicer's SlicerPathName and returns true at
            // the first match. An empty list returns false.
            foreach (Slicer slicer in Slicers)
            {
                if (item.Name != slicer.SlicerPathName) continue;
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the list from the slicers currently on the Excel pivot table, then reconciles
        /// Items with it. InReverseSync is held true for the whole pass, so PartialSync returns at
        /// once if called meanwhile. The earlier value is restored in finally, so a nested call
        /// leaves the flag as it found it and an exception does not leave it set.
        /// </summary>
        public override void ReverseSync(PivotFields rowOrColFields)
        {
            bool wasInReverseSync = InReverseSync;
            InReverseSync = true;
            try
            {
                PivotTableManager manager = Layout.PivotTableManager;
                this.Slicers.Clear();

                // Loop over the slicers and create new slicer objects then add the cache layer information
                Ixvatro.ReportInterface.Slicers slicers = manager.PivotTableExcel.Slicers;
                if (slicers != null)
                {
                    foreach (Ixvatro.ReportInterface.Slicer slicer in slicers)
                    {
                        Ixvatro.Vivid.PresentationEngine.Slicer newSlicer = new Ixvatro.Vivid.PresentationEngine.Slicer(slicer, manager.PivotTableExcel);
                        this.Slicers.Add(newSlicer);

                        // SyncSlicersWithItemsCollection matches items against the SlicerCache set
                        // here, by source name.
                        newSlicer.AddCache(slicer.SlicerCache);
                        newSlicer.AddLevelCache(slicer.SlicerCacheLevel);
                    }
                }

                SyncSlicersWithItemsCollection();
            }
            finally
            {
                InReverseSync = wasInReverseSync;
            }
        }

        /// <summary>
        /// Makes Items agree with Slicers by comparing each item's Name with each slicer cache's
        /// SourceName. An item with no matching slicer is removed. A slicer whose source name has
        /// no item gets one, looked up in the cube cache's symbol table; an existing view model
        /// from the dimensions tree is reused if found, otherwise a new one wraps the cache.
        /// Changes are collected first and applied after both loops, so Items is not modified while
        /// it is being enumerated.
        /// </summary>
        private void SyncSlicersWithItemsCollection()
        {
            // find any items in our collection that aren't slicers
            List<DimensionItemCacheViewModel> itemsToRemove = new List<DimensionItemCacheViewModel>();
            List<DimensionItemCacheViewModel> itemsToAdd = new List<DimensionItemCacheViewModel>();
            foreach (DimensionItemCacheViewModel item in Items)
            {
                bool found = false;
                foreach (Slicer slicer in Slicers)
                {
                    if (slicer.SlicerCache == null || slicer.SlicerCache.SourceName != item.Name) continue;
                    found = true;
                    break;
                }                
                if (!found)
                    itemsToRemove.Add(item);
            }

            // find any slicers that aren't already in our collection and add them
            foreach (Slicer slicer in Slicers)
            {
                // wasn't found in the items list at all, add it
                if (slicer.SlicerCache != null && GetItem(slicer.SlicerCache.SourceName) == null)
                {
                    // look in the cube cache and send off it's reference (instead of recreating it)
                    DimensionItemCache dimensionItemCache = Layout.PivotTableManager.CubeCache.CubeCache.SymbolTable[typeof(DimensionItemCache), slicer.SlicerCache.SourceName] as DimensionItemCache;

                    // A source name that resolves to neither a HierarchyCache nor an
                    // AttributeCache adds nothing.
                    HierarchyCache hierarchyCache = dimensionItemCache as HierarchyCache;
                    if (hierarchyCache != null)
                    {
                        HierarchyCacheViewModel hierarchy = Layout.PivotTableManager.CubeCache.FindInDimensionsChildren(hierarchyCache.Name) as HierarchyCacheViewModel;
                        if (hierarchy == null)
                            hierarchy = new HierarchyCacheViewModel(hierarchyCache);
                        itemsToAdd.Add(hierarchy);
                    }
                    else
                    {
                        AttributeCache attributeCache = dimensionItemCache as AttributeCache;
                        if (attributeCache != null)
                        {
                            AttributeCacheViewModel attribute = Layout.PivotTableManager.CubeCache.FindInDimensionsChildren(attributeCache.Name) as AttributeCacheViewModel;
                            if (attribute == null)
                                attribute = new AttributeCacheViewModel(attributeCache);
                            itemsToAdd.Add(attribute);
                        }
                    }
                }
            }

            // add/remove the items from the items collection
            foreach (DimensionItemCacheViewModel item in itemsToRemove)
                Items.Remove(item);

            foreach (DimensionItemCacheViewModel item in itemsToAdd)
                Items.Add(item);
        }

        /// <summary>
        /// Inner method that messages with the Excel object itself.
        /// </summary>
        /// <param name="slicer"></param>
        public bool AddSlicer(Slicer slicer)
        {
            // Returns false without touching Excel when the pivot table has no slicer collection
            // or already holds a slicer with the same name. Otherwise it takes a cache from
            // slicer.AddCacheToWorkbookCaches, places a slicer on the manager's worksheet using
            // the slicer's path name, name and caption with Type.Missing for the remaining
            // optional arguments, and returns true.
            Ixvatro.ReportInterface.Slicers slicers = Layout.PivotTableManager.PivotTableExcel.Slicers;

            if (slicers != null)
            {
                // first, does this slicer exist already?  If so, do not add it again, just exit...
                foreach (object obj in slicers)
                {
                    Ixvatro.ReportInterface.Slicer s = obj as Ixvatro.ReportInterface.Slicer;

                    if (s != null)
                    {
                        if (s.Name == slicer.Name)
                            return false;
                    }
                }

                SlicerCaches workbookCaches = Layout.PivotTableManager.Workbook.SlicerCaches;
                ReportInterface.SlicerCache cache;
                cache = slicer.AddCacheToWorkbookCaches(workbookCaches);
                cache.Slicers.Add(Layout.PivotTableManager.Worksheet, slicer.SlicerPathName, slicer.Name, slicer.Caption, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);
                return true;

            }

            return false;
        }

        /// <summary>
        /// Deletes every Excel slicer whose name has no counterpart in Slicers. A null collection
        /// does nothing.
        /// </summary>
        public void RemoveSlicers(Ixvatro.ReportInterface.Slicers slicers)
        {
            if (slicers != null)
            {
                // slicers that need to be removed.  For example, if the browser locks the user down to a specific "Day",
                // then we must remove the month, quarter, and year slicers (by loop through the slicer collection that
                // came from the browser
                foreach (object obj in slicers)
                {
                    Ixvatro.ReportInterface.Slicer slicerObject = obj as Ixvatro.ReportInterface.Slicer;
                    if (!IsTableSlicerInSlicers(slicerObject))
                        slicerObject.Delete();
                }
            }
        }

        /// <summary>
        /// Matches by Name only and returns true at the first hit.
        /// </summary>
        public bool IsTableSlicerInSlicers(Ixvatro.ReportInterface.Slicer slicer)
        {
            foreach (Ixvatro.Vivid.PresentationEngine.Slicer sl in Slicers)
            {
                if (sl.Name != slicer.Name) continue;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Slicers are not pivot fields, so this region contributes none.
        /// </summary>
        public override PivotFields GetPivotFields()
        {
            return null;
        }

        /// <summary>
        /// Merges another region into this one: the base contents first, then that region's Items
        /// and Slicers are appended as they are, without checking for duplicates.
        /// </summary>
        public void AddRange(SlicerRegion region)
        {
            base.AddRange(region);
            foreach (DimensionItemCacheViewModel item in region.Items)
                Items.Add(item);
            Slicers.AddRange(region.Slicers);
        }

        /// <summary>
        /// A full sync does exactly the same work as a partial one here.
        /// </summary>
        public override void FullSync()
        {
            PartialSync();
        }

        /// <summary>
        /// Pushes the list to Excel: adds each listed slicer that Excel lacks, then deletes the
        /// Excel slicers that are not listed. Returns immediately if a reverse sync or another
        /// partial sync is already running. InPartialSync is cleared in finally, so an exception
        /// does not block later syncs.
        /// </summary>
        public override void PartialSync()
        {
            if (InPartialSync || InReverseSync) return;
            InPartialSync = true;
            try
            {
                foreach (Slicer slicer in Slicers)
                    AddSlicer(slicer);

                RemoveSlicers(Layout.PivotTableManager.PivotTableExcel.Slicers);
            }
            finally
            {
                InPartialSync = false;
            }
        }
    }
}
