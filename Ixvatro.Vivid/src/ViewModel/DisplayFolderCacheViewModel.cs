/*
 * Wraps a display folder from the cube metadata cache for a tree and a property grid.
 * CreateViewModel sends KPI caches to the KPI view model and all others to this class. The
 * constructor here picks the context menu from the folder's ancestry, and the two browsable
 * properties write straight through to the cached folder.
 */
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.ViewModel;
using System.ComponentModel;
using Ixvatro.Windows.Controls.ViewModel;
using System.Windows;

namespace Ixvatro.Vivid.ViewModel
{
    public class DisplayFolderCacheViewModel : MeasureCacheViewModel
    {
        public static DisplayFolderCacheViewModel CreateViewModel(DisplayFolderCache displayFolderCache, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            KpiCache kpi = displayFolderCache as KpiCache;

            // KpiCache is tested first because a KPI also arrives as a DisplayFolderCache; without
            // this branch KPIs would get the plain folder view model.
            if (kpi != null)
            {
                return KpiCacheViewModel.CreateViewModel(kpi, logicalParent, treeParent);
            }

            return new DisplayFolderCacheViewModel(displayFolderCache, logicalParent, treeParent);
        }

        private void InitializeViewModel(DisplayFolderCache displayFolderCache, ViewModelBase logicalParent)
        {
            this.DisplayFolderCache = displayFolderCache;
        }

        [Browsable(false)]
        public DisplayFolderCache DisplayFolderCache 
        {
            get; 
            private set; 
        }

        [DisplayName("In Dimension")]
        [Browsable(true)]
        public bool InDimension
        {
            // Reads and writes the cached folder directly, and these setters raise no change
            // notification.
            get { return this.DisplayFolderCache.InDimension; }
            set { this.DisplayFolderCache.InDimension = value; }
        }

        [DisplayName("Display Folder Name")]
        [Browsable(true)]
        public string DisplayFolderName
        {
            get
            {
                return this.DisplayFolderCache.DisplayFolderName;
            }
            set
            {
                this.DisplayFolderCache.DisplayFolderName = value;
            }
        }


        public DisplayFolderCacheViewModel(DisplayFolderCache displayFolderCache, ViewModelBase logicalParent, ViewModelBase treeParent)
            : base(displayFolderCache, logicalParent, treeParent)
        {
            this.InitializeViewModel(displayFolderCache, logicalParent);
            // A measure group ancestor takes precedence: a folder under a measure group gets the
            // measure menu. Otherwise a folder under a dimension item gets the dimension menu, and
            // one under neither keeps the menu the base class chose.
            var measureGroupCache = displayFolderCache.FirstParent<MeasureGroupCache>();
            if (measureGroupCache == null)
            {
                if (displayFolderCache.FirstParent<DimensionItemCache>() != null)
                {
                    base.ContextMenuName = "DisplayFolderCacheDimensionContextMenu";
                }
            }
            else
            {
                base.ContextMenuName = "DisplayFolderCacheMeasureContextMenu";
            }
        }


        protected override bool GetIsInOverlay()
        {
            // A folder is shown as in the overlay when any of its children is.
            return this.GetAnyChildInOverlay();
        }
    }
}
