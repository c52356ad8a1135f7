/*
 * View model for a KPI node of the cube tree. It extends the display folder view model, since a
 * KPI groups its value, goal, status and trend elements like a folder, sets the KPI context menu
 * name and keeps a typed reference to the KpiCache.
 */
using System.ComponentModel;
using Ixvatro.Vivid.Model;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.Vivid.ViewModel
{
    public class KpiCacheViewModel : DisplayFolderCacheViewModel
    {
        /// <summary>
        /// Factory in the same form as the other cube item view models; a KPI has no subtypes to
        /// choose between.
        /// </summary>
        public static KpiCacheViewModel CreateViewModel(KpiCache kpiCache, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            return new KpiCacheViewModel(kpiCache, logicalParent, treeParent);
        }

        /// <summary>
        /// Runs after the base constructor, so the KPI menu replaces the folder menu the base set.
        /// </summary>
        private void InitializeViewModel(KpiCache kpiCache, ViewModelBase logicalParent)
        {
            KpiCache = kpiCache;
            ContextMenuName = "KpiCacheContextMenu";
        }

        [Browsable(false)]
        public KpiCache KpiCache { get; private set; }

        public KpiCacheViewModel(KpiCache kpiCache, ViewModelBase logicalParent, ViewModelBase treeParent)
            : base(kpiCache, logicalParent, treeParent)
        {
            InitializeViewModel(kpiCache, logicalParent);
        }
    }
}
