/*
 * Wraps a constructed hierarchy cache for the tree and property grid, keeping a typed reference to
 * the cache and giving it its own context menu. The constructor runs the base constructor first
 * and then the private InitializeViewModel, so the context menu name assigned there is the last
 * one set.
 */
using System.ComponentModel;
using Ixvatro.Vivid.Model;
using Ixvatro.Windows.Controls.ViewModel;
using System.Windows.Forms;
using Ixvatro.Vivid.Dialogs;
using Ixvatro.Vivid.Utility;

namespace Ixvatro.Vivid.ViewModel
{
    public class ConstructedHierarchyCacheViewModel : HierarchyCacheViewModel
    {
        public ConstructedHierarchyCacheViewModel(ConstructedHierarchyCache constructedHierarchyCache, ViewModelBase logicalParent, ViewModelBase treeParent)
            : base(constructedHierarchyCache, logicalParent, treeParent)
        {
            InitializeViewModel(constructedHierarchyCache, logicalParent);
        }

        public static ConstructedHierarchyCacheViewModel CreateViewModel(ConstructedHierarchyCache constructedHierarchyCache, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            return new ConstructedHierarchyCacheViewModel(constructedHierarchyCache, logicalParent, treeParent);
        }

        private void InitializeViewModel(ConstructedHierarchyCache constructedHierarchyCache, ViewModelBase logicalParent)
        {
            ConstructedHierarchyCache = constructedHierarchyCache;
            ContextMenuName = "ConstructedHierarchyCacheContextMenu";
        }

        [Browsable(false)]
        public ConstructedHierarchyCache ConstructedHierarchyCache { get; private set; }
        /// <summary>
        /// Reads and writes the cache's flag directly. Browsable(false) keeps it out of the
        /// property grid, so the display name is never shown there.
        /// </summary>
        [Browsable(false), DisplayName("Not Used")]
        public bool NotUsed { get { return ConstructedHierarchyCache.NotUsed; } set { ConstructedHierarchyCache.NotUsed = value; } }
    }
}
