/*
 * Builds a tree of display nodes over cube items. A hierarchy node holds one node per level, and
 * each level node holds ten fixed aggregate-function nodes, such as Sum and Median, that point
 * back to the same level. Caption-only nodes are leaves with no child collection. ToString shows
 * the caption when it is set, else the underlying item.
 */
using System.Collections.ObjectModel;
using Ixvatro.Vivid.Model;

namespace Ixvatro.Vivid
{
    public class CubeItemCacheWrapper
    {
        public CubeItemCache CubeItemCache { get; set; }
        public ObservableCollection<CubeItemCacheWrapper> Children { get; private set; }
        public string Caption { get; set; }

        /// <summary>
        /// Children stays null here, so these nodes are leaves and callers must check for null.
        /// </summary>
        public CubeItemCacheWrapper(string caption, CubeItemCache cubeItemCache)
        {
            Caption = caption;
            CubeItemCache = cubeItemCache;
        }

        public CubeItemCacheWrapper(CubeItemCache cubeItemCache)
        {
            CubeItemCache = cubeItemCache;
            Caption = null;
            Children = new ObservableCollection<CubeItemCacheWrapper>();
        }

        public CubeItemCacheWrapper(HierarchyCache hierarchyCache)
        {
            CubeItemCache = hierarchyCache;
            Children = new ObservableCollection<CubeItemCacheWrapper>();
            // A hierarchy without levels yields an empty child list.
            if (hierarchyCache.Levels == null) return;
            foreach (var level in hierarchyCache.Levels)
            {
                // Which constructor runs is chosen at compile time from the static type of the
                // elements of Levels.
                Children.Add(new CubeItemCacheWrapper(level));
            }
        }

        public CubeItemCacheWrapper(LevelCache levelCache)
        {
            CubeItemCache = levelCache;
            Children = new ObservableCollection<CubeItemCacheWrapper>
                           {
                               new CubeItemCacheWrapper("Sum", levelCache),
                               new CubeItemCacheWrapper("Aggregate", levelCache),
                               new CubeItemCacheWrapper("Avg", levelCache),
                               new CubeItemCacheWrapper("Max", levelCache),
                               new CubeItemCacheWrapper("Min", levelCache),
                               new CubeItemCacheWrapper("Median", levelCache),
                               new CubeItemCacheWrapper("StDev", levelCache),
                               new CubeItemCacheWrapper("StDevP", levelCache),
                               new CubeItemCacheWrapper("Var", levelCache),
                               new CubeItemCacheWrapper("VarP", levelCache),
                           };
        }

        public override string ToString()
        {
            return Caption ?? CubeItemCache.ToString();
        }
    }
}
