/*
 * Wraps measure group caches for the tree and property grid. CreateViewModel picks the KPI
 * subclass for KPI caches and the plain class for all others. Each constructor calls the base
 * constructor first, then its own private InitializeViewModel, which stores the cache and sets the
 * context menu name. The browsable properties read and write straight through to the wrapped
 * cache, and StartDrillthroughColumnEditor opens a hosted WPF editor over that same cache.
 */
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.ComponentModel;
using Ixvatro.Vivid.Dialogs;
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.Utility;
using Ixvatro.Vivid.DataContracts;
using Ixvatro.Windows.Controls.ViewModel;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows;

namespace Ixvatro.Vivid.ViewModel
{
    public class MeasureGroupCacheViewModel : MeasureCacheViewModel
    {
        /// <summary>
        /// Chooses by the cache's runtime type, so a KPI cache passed here still gets the KPI view
        /// model; a null cache fails the is test and takes the plain branch.
        /// </summary>
        public static MeasureGroupCacheViewModel CreateViewModel(MeasureGroupCache measureGroupCache, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (measureGroupCache is KpiMeasureGroupCache)
            {
                return KpiMeasureGroupCacheViewModel.CreateViewModel(measureGroupCache as KpiMeasureGroupCache, logicalParent, treeParent);
            }
            else
            {
                return new MeasureGroupCacheViewModel(measureGroupCache, logicalParent, treeParent);
            }
        }

        /// <summary>
        /// Private, not virtual, so each constructor calls only its own class's version and the KPI
        /// subclass's same-named method never replaces this one.
        /// </summary>
        private void InitializeViewModel(MeasureGroupCache measureGroupCache, ViewModelBase logicalParent)
        {
            MeasureGroupCache = measureGroupCache;
            ContextMenuName = "MeasureGroupCacheContextMenu";
        }

        [Browsable(false)]
        public MeasureGroupCache MeasureGroupCache { get; private set; }

        /// <summary>
        /// Passes straight through to the cache, and no change notification is raised here.
        /// </summary>
        [Browsable(true),DisplayName("Measure Group Name")]
        public string MeasureGroupName { get { return MeasureGroupCache.MeasureGroupName;} set { MeasureGroupCache.MeasureGroupName = value;} }

        /// <summary>
        /// Returns the cache's collection object itself, so changes made to it through this
        /// property change the cache.
        /// </summary>
        [DisplayName("Drillthrough Column List")]
        [Browsable(true)]
        public ObservableCollection<CubeItemCache> DrillthroughColumnList { get { return MeasureGroupCache.DrillthroughColumnList; } }

        [Browsable(true), DisplayName("Dimensions")]
        public ObservableCollection<DimensionCache> Dimensions { get { return MeasureGroupCache.Dimensions; } }

        public MeasureGroupCacheViewModel(MeasureGroupCache measureGroupCache, ViewModelBase logicalParent, ViewModelBase treeParent)
            : base(measureGroupCache, logicalParent, treeParent)
        {
            InitializeViewModel(measureGroupCache, logicalParent);
        }

        /// <summary>
        /// The group counts as in the overlay whenever GetAnyChildInOverlay reports a child in it.
        /// </summary>
        protected override bool GetIsInOverlay()
        {
            return GetAnyChildInOverlay();
        }

        public void StartDrillthroughColumnEditor()
        {
            var drillthroughColumnCacheEditor = new DrillthroughEditor(new DrillthroughEditorViewModel(MeasureGroupCache));
            // Windows Forms host for the WPF editor, whose view model is given this group's cache
            // directly.
            var form = new WpfHost("drillthroughEditor", "Drillthrough Editor", drillthroughColumnCacheEditor, true, 1, false, VividGlobals.VividAddIn.ContextManager, true, false, Helper.GetIcon("VividSymbol.ico"));
            form.StartPosition = FormStartPosition.CenterScreen;
            Helper.ShowFormAsExcelChild(form, true);
        }
    }

    public class KpiMeasureGroupCacheViewModel : MeasureGroupCacheViewModel
    {
        public static KpiMeasureGroupCacheViewModel CreateViewModel(KpiMeasureGroupCache kpiMeasureGroupCache, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            return new KpiMeasureGroupCacheViewModel(kpiMeasureGroupCache, logicalParent, treeParent);}

        /// <summary>
        /// Runs after the base constructor has already set the measure group menu name, so this
        /// assignment replaces it with the KPI menu.
        /// </summary>
        private void InitializeViewModel(KpiMeasureGroupCache kpiMeasureGroupCache, ViewModelBase logicalParent)
        {
            KpiMeasureGroupCache = kpiMeasureGroupCache;
            ContextMenuName = "KpiCacheContextMenu";
        }

        /// <summary>
        /// Same object as MeasureGroupCache, kept with its KPI type and hidden from the grid.
        /// </summary>
        [Browsable(false)]
        public KpiMeasureGroupCache KpiMeasureGroupCache { get; private set; }

        public KpiMeasureGroupCacheViewModel(KpiMeasureGroupCache kpiMeasureGroupCache, ViewModelBase logicalParent, ViewModelBase treeParent)
            : base(kpiMeasureGroupCache, logicalParent, treeParent)
        {
            InitializeViewModel(kpiMeasureGroupCache, logicalParent);
        }
    }
}
