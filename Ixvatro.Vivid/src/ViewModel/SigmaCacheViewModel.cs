/*
 * View model of the pivot table's values field (SigmaCache) in a row or column region. It is an
 * attribute view model whose typed SigmaCache reference lets the regions, the drag and drop helper
 * and the visualizer configuration tell the values field from real dimension items.
 */
using System.ComponentModel;
using Ixvatro.Vivid.Model;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.Vivid.ViewModel
{
    public class SigmaCacheViewModel : AttributeCacheViewModel
    {
        /// <summary>
        /// Factory in the same form as the other cube item view models; the values field has no
        /// subtypes to choose between.
        /// </summary>
        public static SigmaCacheViewModel CreateViewModel(SigmaCache sigmaCache, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            return new SigmaCacheViewModel(sigmaCache, logicalParent, treeParent);
        }

        private void InitializeViewModel(SigmaCache sigmaCache, ViewModelBase logicalParent)
        {
            SigmaCache = sigmaCache;
        }

        /// <summary>
        /// Hidden from the property grid.
        /// </summary>
        [Browsable(false)]
        public SigmaCache SigmaCache { get; private set; }

        public SigmaCacheViewModel(SigmaCache sigmaCache, ViewModelBase logicalParent, ViewModelBase treeParent)
            : base(sigmaCache, logicalParent, treeParent)
        {
            InitializeViewModel(sigmaCache, logicalParent);
        }
    }
}
