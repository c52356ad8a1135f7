/*
 * Wraps an Excel slicer, or a cube item that can become one, together with the slicer caches it
 * draws on. Caches are kept in two static dictionaries keyed by name and shared by every Slicer
 * instance, so the first Slicer created for a name makes the cache and later ones reuse it.
 * SlicerPathName picks the most specific source name available. AddCacheToWorkbookCaches uses that
 * name to find or create the matching workbook slicer cache. ComputeVisibleItems reads visible
 * items from those Excel slicers on the same pivot table that carry this slicer's name.
 */
using System.Collections.Generic;
using Ixvatro.ReportInterface;
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.Utility;

namespace Ixvatro.Vivid.PresentationEngine
{
    public class Slicer
    {
        /// <summary>
        /// Static, so entries are shared by all slicers for the life of the process, and a key is
        /// never replaced once it has been added.
        /// </summary>
        private static readonly Dictionary<string, SlicerCache> SlicerCaches = new Dictionary<string, SlicerCache>();
        private static readonly Dictionary<string, SlicerLevelCache> SlicerLevelCaches = new Dictionary<string, SlicerLevelCache>();
        private readonly List<string> _visibleItemsList = new List<string>();

        public Slicer(ReportInterface.Slicer slicer, PivotTable pivotTable)
        {
            Caption = slicer.Caption;
            Name = slicer.Name;
            // The cache is looked up by the Excel cache's name, so two Excel slicers on the same
            // cache share one wrapper.
            AddCache(slicer.SlicerCache);
            
            SlicerInternal = slicer;
            PivotTable = pivotTable;
        }

        /// <summary>
        /// Copy constructor: reuses the source's caches and Excel slicer but attaches them to
        /// another pivot table, without touching the static dictionaries.
        /// </summary>
        public Slicer(Slicer slicer, PivotTable pivotTable)
        {
            PivotTable = pivotTable;
            Caption = slicer.Caption;
            Name = slicer.Name;
            SlicerInternal = slicer.SlicerInternal;
            SlicerCache = slicer.SlicerCache;
            SlicerCacheLevel = slicer.SlicerCacheLevel;
        }

        public Slicer(CubeItemCache item)
        {
            Caption = item.Caption;
            Name = item.Name;
            AddCache(item);
            // Only level items also get a level cache. For any other item SlicerCacheLevel stays
            // null, and SlicerPathName falls back to the item cache.
            var levelCache = item as LevelCache;
            if (levelCache != null)
            {
                AddLevelCache(levelCache);
            }

            PivotTable = item.Cube.PivotTableManager.PivotTableExcel;
        }

        public string Caption { get; set; }
        public string Name { get; set; }
        public SlicerCache SlicerCache { get; set; }
        /// <summary>
        /// Holds the SlicerLevelCache set by AddLevelCache; that assignment requires
        /// SlicerLevelCache to derive from SlicerCache.
        /// </summary>
        public SlicerCache SlicerCacheLevel { get; set; }

        public IList<string> VisibleItemsList
        {
            get { return _visibleItemsList; }
        }

        public SlicerCache AddCache(CubeItemCache item)
        {
            SlicerCache cache;
            // On a repeated name the existing cache is returned and the new item is ignored, so
            // the cache keeps the data of whichever item was seen first.
            if (!SlicerCaches.TryGetValue(item.Name, out cache))
            {
                cache = new SlicerCache(item);
                SlicerCaches.Add(item.Name, cache);
            }

            SlicerCache = cache;
            return cache;
        }

        public SlicerLevelCache AddLevelCache(CubeItemCache item)
        {
            SlicerLevelCache levelCache;
            if (!SlicerLevelCaches.TryGetValue(item.Name, out levelCache))
            {
                levelCache = new SlicerLevelCache(item);
                SlicerLevelCaches.Add(item.Name, levelCache);
            }

            SlicerCacheLevel = levelCache;
            return levelCache;
        }

        public SlicerCache AddCache(ReportInterface.SlicerCache slicerCache)
        {
            SlicerCache cache;
            if (!SlicerCaches.TryGetValue(slicerCache.Name, out cache))
            {
                cache = new SlicerCache(slicerCache);
                SlicerCaches.Add(slicerCache.Name, cache);
            }

            SlicerCache = cache;
            return cache;
        }

        public SlicerLevelCache AddLevelCache(SlicerCacheLevel slicerCache)
        {
            SlicerLevelCache levelCache;
            if (!SlicerLevelCaches.TryGetValue(slicerCache.Name, out levelCache))
            {
                levelCache = new SlicerLevelCache(slicerCache);
                SlicerLevelCaches.Add(slicerCache.Name, levelCache);
            }

            SlicerCacheLevel = levelCache;
            return levelCache;
        }

        /// <summary>
        /// The level cache's source name wins over the item cache's, which wins over the slicer's
        /// own Name. For example, a slicer built from a non-level item returns its cache's source
        /// name.
        /// </summary>
        public string SlicerPathName
        {
            get        
            {
                if (SlicerCacheLevel != null)
                {
                    return SlicerCacheLevel.SourceName;
                }

                if (SlicerCache != null)
                {
                    return SlicerCache.SourceName;
                }
                else
                {
                    return Name;
                }
            }
        }

        public ReportInterface.SlicerCache AddCacheToWorkbookCaches(SlicerCaches slicerCaches)
        {
            // The cache name is built from the dimension and hierarchy parts of the path, and it
            // is only used when no existing cache matches.
            var slicerCacheName = SlicerCache.CreateSlicerCacheName(Helper.GetDimensionName(SlicerPathName), Helper.GetHierarchyName(SlicerPathName));

            string hierarchyPath = Helper.GetHierarchyPath(SlicerPathName);
            // An existing workbook cache whose source is this hierarchy is reused, so a second
            // slicer on the same hierarchy returns that cache instead of adding another.
            foreach (var slicerObject in slicerCaches)
            {
                var slicerCacheInternal = slicerObject as ReportInterface.SlicerCache;
                if (slicerCacheInternal != null && slicerCacheInternal.SourceName == hierarchyPath)
                {
                    return slicerCacheInternal;
                }
            }

            return slicerCaches.Add(PivotTable, hierarchyPath, slicerCacheName);
        }

        public ReportInterface.Slicer SlicerInternal { get; set; }

        private PivotTable PivotTable { get; set; }

        internal List<ReportInterface.Slicer> AssociatedSlicers()
        {
            var slicers = PivotTable.Slicers;
            var result = new List<ReportInterface.Slicer>();
            if (slicers != null)
            {
                foreach (var slicer in slicers)
                {
                    var internalSlicer = slicer as ReportInterface.Slicer;
                    // Matching is by slicer name only, so every slicer on the pivot table with
                    // this Name is returned; the list may be empty.
                    if (internalSlicer != null && internalSlicer.Name == Name)
                    {
                        result.Add(internalSlicer);
                    }
                }
            }

            return result;
        }

        internal void ComputeVisibleItems()
        {
            var attachedSlicers = AssociatedSlicers();
            if (attachedSlicers == null)
                return;

            // This list spans all attached slicers, so a string already taken from one slicer is
            // not added again from another. Contains compares strings by ordinal equality.
            var uniqueVisibleItems = new List<string>();
            foreach (var slicer in attachedSlicers)
            {
                var slicerCache = slicer.SlicerCache;

                // The cache's visible items are read as an array; if the value is not an array,
                // that slicer contributes nothing.
                var visibleItems = slicerCache.VisibleSlicerItemsList as System.Array;
                if (visibleItems != null)
                {
                    VisibleItemsList.Clear();
                    foreach (var si in visibleItems)
                    {
                        if (si != null)
                        {
                            string s;
                            try
                            {
                                s = si as string;
                            }
                            catch (System.Exception)
                            {
                                continue;
                            }
                            if (!uniqueVisibleItems.Contains(s))
                            {
                                uniqueVisibleItems.Add(s);
                                VisibleItemsList.Add(s);
                            }
                        }
                    }
                }
            }
        }
    }
}
