/*
 * View model for attribute nodes of the cube tree. Its factory picks the most specific view model
 * for the cache object, and its browsable properties pass straight through to the AttributeCache
 * for a property grid. IsInMeasuresOnly reads the current pivot layout to tell whether the
 * attribute appears only through a measure tied to it and in no axis, filter or slicer region.
 */
using System.ComponentModel;
using Microsoft.AnalysisServices.AdomdClient;
using Ixvatro.Vivid.Model;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.Vivid.ViewModel
{
    public class AttributeCacheViewModel : DimensionItemCacheViewModel
    {
        /// <summary>
        /// Order matters: SigmaCache and HierarchyCache are both attribute caches, so they are
        /// tested before the fallback to a plain AttributeCacheViewModel. An object that matched
        /// both would get a SigmaCacheViewModel, since that test comes first.
        /// </summary>
        public static AttributeCacheViewModel CreateViewModel(AttributeCache attributeCache, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            SigmaCache attributeConvertToSigmaCache = attributeCache as SigmaCache;
            if (attributeConvertToSigmaCache != null)
            {
                return SigmaCacheViewModel.CreateViewModel(attributeConvertToSigmaCache, logicalParent, treeParent);
            }

            HierarchyCache attributeConvertToHierarchyCache = attributeCache as HierarchyCache;
            if (attributeConvertToHierarchyCache != null)
            {
                return HierarchyCacheViewModel.CreateViewModel(attributeConvertToHierarchyCache, logicalParent, treeParent);
            }

            return new AttributeCacheViewModel(attributeCache, logicalParent, treeParent);
        }

        private void InitializeViewModel(AttributeCache attributeCache, ViewModelBase logicalParent)
        {
            AttributeCache = attributeCache;
            ContextMenuName = "AttributeCacheContextMenu";
        }

        /// <summary>
        /// Hidden from the grid; the browsable properties below expose its fields instead.
        /// </summary>
        [Browsable(false)]
        public AttributeCache AttributeCache { get; private set; }

        #region Properties to bind to grid
        /// <summary>
        /// Each grid property reads and writes the shared AttributeCache directly, so an edit
        /// changes the cache itself and raises no PropertyChanged from this view model.
        /// </summary>
        [DisplayName("Dimension")]
        [Browsable(true)]
        public DimensionCache Dimension
        {
            get
            {
                return AttributeCache.Dimension;
            }
            set
            {
                AttributeCache.Dimension = value;
            }
        }

        [DisplayName("Level Name")]
        [Browsable(true)]
        public string LevelName
        {
            get
            {
                return AttributeCache.LevelName;
            }
            set
            {
                AttributeCache.LevelName = value;
            }
        }

        [DisplayName("Hierarchy Type")]
        [Browsable(true)]
        public HierarchyOrigin HierarchyType
        {
            get
            {
                return AttributeCache.HierarchyType;
            }
            set
            {
                AttributeCache.HierarchyType = value;
            }
        }

        [DisplayName("Estimated Level Members Count")]
        [Browsable(true)]
        public long EstimatedLevelMembersCount
        {
            get
            {
                return AttributeCache.EstimatedLevelMembersCount;
            }
            set
            {
                AttributeCache.EstimatedLevelMembersCount = value;
            }
        }

        [DisplayName("Default Member")]
        [Browsable(true)]
        public string DefaultMember
        {
            get
            {
                return AttributeCache.DefaultMember;
            }
            set
            {
                AttributeCache.DefaultMember = value;
            }
        }

        [DisplayName("Default Member Is All")]
        [Browsable(true)]
        public bool DefaultMemberIsAll
        {
            get
            {
                return AttributeCache.DefaultMemberIsAll;
            }
            set
            {
                AttributeCache.DefaultMemberIsAll = value;
            }
        }

        [DisplayName("Number Of Levels")]
        [Browsable(true)]
        public int NumberOfLevels
        {
            get
            {
                return AttributeCache.NumberOfLevels;
            }
            set
            {
                AttributeCache.NumberOfLevels = value;
            }
        }

        #endregion Properties to bind to grid

        public AttributeCacheViewModel(AttributeCache attributeCache, ViewModelBase logicalParent = null, ViewModelBase treeParent = null)
            : base(attributeCache, logicalParent, treeParent)
        {
            InitializeViewModel(attributeCache, logicalParent);
        }

        /// <summary>
        /// Returns false when there is no cube, pivot manager or current layout. Otherwise true
        /// needs two things: some measure in the measures region must name this attribute as its
        /// associated implicit dimension item, and the attribute's name must be in none of the
        /// columns, rows, filters or slicers regions. For example, a linked measure with the
        /// attribute also on rows gives false.
        /// </summary>
        public bool IsInMeasuresOnly()
        {
            if(Cube == null || Cube.PivotTableManager == null || Cube.PivotTableManager.CurrentLayout == null)
            {
                return false;
            }

            var pivotLayout = Cube.PivotTableManager.CurrentLayout;

            bool hasAssociatedMeasure = false;
            // Matching is by name against this attribute's Name. The foreach casts every item in
            // the measures region to MeasureCacheViewModel, so the region is expected to hold only
            // those.
            foreach (MeasureCacheViewModel measure in pivotLayout.MeasuresRegion.Items)
            {
                if(measure.AssociatedImplicitDimensionItem == this.Name)
                {
                    hasAssociatedMeasure = true;
                    break;
                }
            }

            if(!hasAssociatedMeasure)
            {
                return false;
            }

            // Region membership is also checked by name, and the checks stop at the first region
            // that holds it.
            if(pivotLayout.ColumnsRegion.IsInRegion(Name) 
                || pivotLayout.RowsRegion.IsInRegion(Name) 
                || pivotLayout.FiltersRegion.IsInRegion(Name) 
                || pivotLayout.SlicersRegion.IsInRegion(Name))
            {
                return false;
            }

            return true;
        }
    }
}
