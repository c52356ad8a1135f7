/*
 * View model for a KPI element node. It extends the measure view model, sets the KPI context menu
 * name and exposes the cache's aliased measure, graphic name and element name as browsable
 * property grid entries. Those entries read and write straight through to the KpiElementCache.
 */
using System.ComponentModel;
using Ixvatro.Vivid.Model;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.Vivid.ViewModel
{
    public class KpiElementCacheViewModel : MeasureCacheViewModel
    {
        /// <summary>
        /// Factory in the same form as the other cube item view models; unlike
        /// AttributeCacheViewModel.CreateViewModel it has no subtypes to choose between.
        /// </summary>
        public static KpiElementCacheViewModel CreateViewModel(KpiElementCache kpiElementCache, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            return new KpiElementCacheViewModel(kpiElementCache, logicalParent, treeParent);
        }

        /// <summary>
        /// Runs after the base constructor, so the context menu name set here replaces any name the
        /// base set.
        /// </summary>
        private void InitializeViewModel(KpiElementCache kpiElementCache, ViewModelBase logicalParent)
        {
            KpiElementCache = kpiElementCache;
            ContextMenuName = "KpiCacheContextMenu";
        }

        /// <summary>
        /// Hidden from the property grid. The three browsable properties below expose its fields
        /// and write changes directly into this cache without raising PropertyChanged.
        /// </summary>
        [Browsable(false)]
        public KpiElementCache KpiElementCache { get; private set; }

        #region Properties to be browsable
        [Browsable(true)]
        [DisplayName("Aliased Measure")]
        public MeasureCache AliasedMeasure
        {
            get
            {
                return KpiElementCache.AliasedMeasure;
            }
            set
            {
                KpiElementCache.AliasedMeasure = value;
            }
        }

        [DisplayName("Graphic Name")] 
        [Browsable(true)]
        public string GraphicName
        {
            get
            {
                return KpiElementCache.GraphicName;
            }
            set
            {
                KpiElementCache.GraphicName = value;
            }
        }

        [Browsable(true)]
        [DisplayName("Element Name")]
        public string ElementName
        {
            get
            {
                return KpiElementCache.ElementName;
            }
            set
            {
                KpiElementCache.ElementName = value;
            }
        } 
        #endregion
        public KpiElementCacheViewModel(KpiElementCache kpiElementCache, ViewModelBase logicalParent, ViewModelBase treeParent)
            : base(kpiElementCache, logicalParent, treeParent)
        {
            InitializeViewModel(kpiElementCache, logicalParent);
        }
    }
}
