/*
 * Wraps a dimension-level cache item for the pivot layout editor and passes its properties
 * straight through to that cache. The static factory picks the most specific view model by the
 * item's runtime type. Visibility works through a static list shared by all instances. When the
 * cube is in auto-filter mode, a dimension is shown only if it belongs to no measure group, or if
 * every non-KPI measure in the measures region uses it. That list is rebuilt on demand and dropped
 * after each check. The filter command takes the item out of every region that holds it, or puts
 * it in the filters region if no region held it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Ixvatro.ReportInterface;
using Ixvatro.Vivid.Dialogs;
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.PresentationEngine;
using Ixvatro.Vivid.Utility;
using Ixvatro.Windows.Controls.ViewModel;
using MessageBox = System.Windows.Forms.MessageBox;

namespace Ixvatro.Vivid.ViewModel
{
    public class DimensionItemCacheViewModel : CubeItemCacheViewModel
    {
        /// <summary>
        /// The type tests run in a fixed order and the first match wins. Any other item gets the
        /// plain base view model.
        /// </summary>
        public static DimensionItemCacheViewModel CreateViewModel(DimensionItemCache dimensionItemCache, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (dimensionItemCache is NamedDimensionSet)
            {
                return NamedDimensionSetViewModel.CreateViewModel(dimensionItemCache as NamedDimensionSet, logicalParent, treeParent);
            }
            if (dimensionItemCache is AttributeCache)
            {
                return AttributeCacheViewModel.CreateViewModel(dimensionItemCache as AttributeCache, logicalParent, treeParent);
            }
            if (dimensionItemCache is DimensionCache)
            {
                return DimensionCacheViewModel.CreateViewModel(dimensionItemCache as DimensionCache, logicalParent, treeParent);
            }

            return new DimensionItemCacheViewModel(dimensionItemCache, logicalParent, treeParent);
        }

        private void InitializeViewModel(DimensionItemCache dimensionItemCache, ViewModelBase logicalParent)
        {
            DimensionItemCache = dimensionItemCache;
        }

        [Browsable(false)]
        public DimensionItemCache DimensionItemCache { get; private set; }

        [DisplayName("Visible Items")]
        [Browsable(true)]
        public ObservableCollection<string> VisibleItems
        {
            get { return DimensionItemCache.VisibleItems; }
        }

        [DisplayName("Current Page Name")]
        [Browsable(true)]
        public string CurrentPageName
        {
            get { return DimensionItemCache.CurrentPageName; }

            set { DimensionItemCache.CurrentPageName = value; }
        }

        [Browsable(true)]
        [DisplayName("Enable Multiple Page Items")]
        public bool EnableMultiplePageItems
        {
            get { return DimensionItemCache.EnableMultiplePageItems; }

            set { DimensionItemCache.EnableMultiplePageItems = value; }
        }

        [Browsable(true)]
        [DisplayName("Dimension Type")]
        public DimensionCacheType DimensionType
        {
            get { return DimensionItemCache.DimensionType; }

            set { DimensionItemCache.DimensionType = value; }
        }

        [DisplayName("Dimension Type Custom")]
        [Browsable(true)]
        public DimensionCacheType DimensionTypeCustom
        {
            get { return DimensionItemCache.DimensionTypeCustom; }

            set { DimensionItemCache.DimensionTypeCustom = value; }
        }

        /// <summary>
        /// With this flag true, every visibility check clears the merged list when it finishes, so
        /// the next check rebuilds it from the current measures.
        /// </summary>
        static DimensionItemCacheViewModel()
        {
            CanChangeMeasureGroupList = true;
        }

        /// <summary>
        /// Null means not yet computed. After SetPartOfNoMeasureGroups runs, the value stays fixed
        /// for the life of this instance.
        /// </summary>
        private bool? _partOfNoMeasureGroups = null;

        public DimensionItemCacheViewModel(DimensionItemCache dimensionItemCache, ViewModelBase logicalParent, ViewModelBase treeParent) : base(dimensionItemCache, logicalParent, treeParent)
        {
            // The command's parameter is the item to act on. It is built before
            // InitializeViewModel, after the base constructor has already run with the cache.
            AddDimensionItemToFilterCommand = new PermissionedCommand<DimensionItemCacheViewModel>(AddDimensionItemToFilterExecute, AddDimensionItemToFilterCanExecute);
            InitializeViewModel(dimensionItemCache, logicalParent);
        }

        /// <summary>
        /// Shared by all instances and keyed by dimension name. Null means the intersection has not
        /// been computed, not that it is empty.
        /// </summary>
        internal static Dictionary<string, DimensionCache> MergedMeasureGroupList { get; set; }
        internal static bool CanChangeMeasureGroupList { get; set; }

        public virtual bool AllItemsVisible
        {
            get { return DimensionItemCache.AllItemsVisible; }
        }

        /// <summary>
        /// Intersects dimensions by name across measures. Each non-KPI measure contributes the
        /// union of its measure groups' dimensions, and a name seen twice keeps the last one. The
        /// first such measure seeds the list when it is null. Each later measure keeps only the
        /// names it shares with the list, storing its own DimensionCache objects. Example: measure
        /// A covers {Date, Product} and B covers {Date, Store}, so the result is {Date}. If a
        /// measure throws, it is skipped and the list is left unchanged. With no non-KPI measures,
        /// the list stays null.
        /// </summary>
        public static void MeasureGroupIntersection(ObservableCollection<MeasureCacheViewModel> measures)
        {
            foreach(MeasureCacheViewModel m in measures)
            {
                if (m is KpiElementCacheViewModel)
                {
                    continue;
                }
                    
                var dims = new Dictionary<string, DimensionCache>();
                
                try
                {
                    foreach (MeasureGroupCache mg in m.MeasureCache.MeasureGroups)
                    {
                        if (mg.Dimensions != null)
                        {
                            foreach (DimensionCache dim in mg.Dimensions)
                            {
                                dims[dim.Name] = dim;
                            }
                        }
                    }

                    // If a list already exists when this method is called, the first measure is
                    // intersected with it rather than replacing it.
                    if (MergedMeasureGroupList == null)
                    {
                        MergedMeasureGroupList = dims;
                        continue;
                    }

                    var output = new Dictionary<string,DimensionCache>();
                    DimensionCache dim2;
                    foreach (string dimName in MergedMeasureGroupList.Keys)
                    {
                        if (dims.TryGetValue(dimName, out dim2))
                        {
                            output[dimName] = dim2;
                        }
                    }
                    MergedMeasureGroupList = output;
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// An item counts as in the overlay when its name is in the rows, columns, filters or
        /// slicers region. It also counts when an implicit measure of the same name is itself in
        /// the overlay. Without a current layout, the result is false.
        /// </summary>
        protected override bool GetIsInOverlay()
        {
            if (Cube == null || Cube.PivotTableManager == null || Cube.PivotTableManager.CurrentLayout == null)
            {
                return false;
            }
            if (Cube.PivotTableManager.CurrentLayout.RowsRegion.IsInRegion(Name))
            {
                return true;
            }
            if (Cube.PivotTableManager.CurrentLayout.ColumnsRegion.IsInRegion(Name))
            {
                return true;
            }
            if (Cube.PivotTableManager.CurrentLayout.FiltersRegion.IsInRegion(Name))
            {
                return true;
            }
            if (Cube.PivotTableManager.CurrentLayout.SlicersRegion.IsInRegion(Name))
            {
                return true;
            }
            MeasureCache m;
            if (Cube.ImplicitMeasureDictionary != null && Cube.ImplicitMeasureDictionary.TryGetValue(Name, out m) && m.IsInOverlay)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check if a dimension should be visible in the PivotTable.
        /// </summary>
        public override Visibility ShouldBeVisibleCheck()
        {
            // The overlay flag is refreshed before any early return, so it stays current even when
            // visibility is settled by the first test.
            IsInOverlay = GetIsInOverlay();
            if (Cube == null || Cube.PivotTableManager == null || Cube.PivotTableManager.CurrentLayout == null)
            {
                return Visibility.Visible;
            }
            // Hidden items are collapsed only while the add-in's hide-deleted mode is on.
            if (Hidden && VividAddIn.HideDeletedItemsMode)
            {
                return Visibility.Collapsed;
            }

            var isAutoFilter = false;
            if (Cube.PivotTableManager.CubeCache != null)
            {
                isAutoFilter = Cube.PivotTableManager.CubeCache.IsAutoFilter;
            }

            var dim = this as DimensionCacheViewModel;
            var virtDim = this as VirtualDimensionCacheViewModel;

            //This filters non NamedDimensionSets that have no children since it makes a nice list to have them
            if (dim != null && virtDim == null && Children.Count == 0)
            {
                return Visibility.Collapsed;
            }

            try
            {
                if (isAutoFilter)
                {
                    // Under auto-filter, only dimensions are filtered by measure. Attributes,
                    // named sets and other non-dimension items stay visible.
                    if(dim == null)
                    {
                        return Visibility.Visible;
                    }

                    var items = Cube.PivotTableManager.CurrentLayout.MeasuresRegion.Items;

                    // A dimension that belongs to no measure group cannot be ruled out by the
                    // chosen measures, so it is always shown.
                    SetPartOfNoMeasureGroups(dim.DimensionCache);

                    if (_partOfNoMeasureGroups.HasValue && _partOfNoMeasureGroups.Value)
                    {
                        return Visibility.Visible;
                    }

                    if (MergedMeasureGroupList == null)
                    {
                        MeasureGroupIntersection(items);
                    }

                    // The dimension is shown only if a merged entry has the same name. When the
                    // list is still null (no usable measures), the code falls through and shows
                    // it.
                    if (MergedMeasureGroupList != null)
                    {
                        foreach(var mgDim in MergedMeasureGroupList.Values)
                        {
                            if (mgDim != null && Name != null && mgDim.Name == Name)
                            {
                                return Visibility.Visible;
                            }
                        }

                        return Visibility.Collapsed;
                    }

                    return Visibility.Visible;                
                }
            }
            finally
            {
                // This runs on every exit path, including the early returns. While the flag is
                // false, the list built by one check is kept and reused by later checks on other
                // items.
                if (CanChangeMeasureGroupList)
                {
                    MergedMeasureGroupList = null;
                }
            }

            return Visibility.Visible;
        }

        /// <summary>
        /// Scans the cube's measure collection for measure-group entries whose dimensions contain
        /// this exact cache object. A first hit gives false, and no hit gives true. The result is
        /// computed once and cached.
        /// </summary>
        private void SetPartOfNoMeasureGroups(DimensionCache dimensionCache)
        {
            if (_partOfNoMeasureGroups.HasValue)
            {
                return;
            }

            foreach (var m in Cube.Measures)
            {
                var mg = m as MeasureGroupCache;

                if (mg != null && mg.Dimensions != null && mg.Dimensions.Contains(dimensionCache))
                {
                    _partOfNoMeasureGroups = false;
                    break;
                }
            }

            if (!_partOfNoMeasureGroups.HasValue)
            {
                _partOfNoMeasureGroups = true;
            }
        }

        #region Commands

        public PermissionedCommand<DimensionItemCacheViewModel> AddDimensionItemToFilterCommand { get; set; }
        /// <summary>
        /// Acts as a toggle. An item already placed anywhere, including as an implicit measure, is
        /// removed from every region that holds it. Only an item found in none of them is added to
        /// filters. Running the command twice therefore first adds the item to filters, then takes
        /// it out.
        /// </summary>
        public void AddDimensionItemToFilterExecute(DimensionItemCacheViewModel dimensionItem)
        {
            bool isInOverlay = false;
            
            if (dimensionItem.Cube.PivotTableManager.CurrentLayout.IsFieldInColumns(dimensionItem.Name))
            {
                dimensionItem.Cube.PivotTableManager.CurrentLayout.ColumnsRegion.RemoveItem(dimensionItem.Name);
                isInOverlay = true;
            }

            if (dimensionItem.Cube.PivotTableManager.CurrentLayout.IsFieldInRows(dimensionItem.Name))
            {
                dimensionItem.Cube.PivotTableManager.CurrentLayout.RowsRegion.RemoveItem(dimensionItem.Name);
                isInOverlay = true;
            }

            if (dimensionItem.Cube.PivotTableManager.CurrentLayout.IsFieldInFilters(dimensionItem.Name))
            {
                dimensionItem.Cube.PivotTableManager.CurrentLayout.FiltersRegion.RemoveItem(dimensionItem.Name);
                isInOverlay = true;
            }

            if (dimensionItem.Cube.PivotTableManager.CurrentLayout.IsFieldInSlicers(dimensionItem.Name))
            {
                dimensionItem.Cube.PivotTableManager.CurrentLayout.SlicersRegion.RemoveItem(dimensionItem.Name);
                isInOverlay = true;
            }

            if (dimensionItem.Cube.PivotTableManager.CurrentLayout.IsImplicitMeasureInMeasures(dimensionItem.Name))
            {
                dimensionItem.Cube.PivotTableManager.CurrentLayout.MeasuresRegion.RemoveImplicitItem(dimensionItem.Name);
                isInOverlay = true;
            }

            if (!isInOverlay)
            {
                try
                {
                    // What is added is this view model, not the command parameter.
                    dimensionItem.Cube.PivotTableManager.CurrentLayout.FiltersRegion.Items.Add(this);
                }
                catch (CacheViewModelItemNotAddedException)
                {
                    // A rejected add is undone so the filters region does not keep a half-added
                    // entry.
                    dimensionItem.Cube.PivotTableManager.CurrentLayout.FiltersRegion.Items.Remove(this);
                }
            }

            // Runs on both the add and the remove path, so bound views refresh either way.
            ChangeNotify();
        }

        /// <summary>
        /// Always enabled. The guard returns true whatever the item.
        /// </summary>
        public bool AddDimensionItemToFilterCanExecute(DimensionItemCacheViewModel dimensionItem)
        {
            return true;
        }
        
        #endregion

        #region Methods

        /// <summary>
        /// Opens the named-set editor on a calculation built from this item's cache, using the
        /// named-set constructor when this is a named-set view model. The calculation-in-progress
        /// flag is set before the dialog is built. The insertion parent comes from the selected
        /// item's cache, or null when nothing is selected.
        /// </summary>
        internal void EditAttribute(PivotTableEditor pivotTableEditor, CubeItemCacheViewModel selectedItemParent)
        {
            var calcViewModel = (this is NamedDimensionSetViewModel) ? new CalculationViewModel(new Calculation((NamedDimensionSet)DimensionItemCache), null, null) : new CalculationViewModel(new Calculation(DimensionItemCache), null, null);
            CubeCacheViewModel.InCalculation = true;
            var parent = Helper.LocationInPteToInsert(CubeItemCache, (selectedItemParent == null) ? null : selectedItemParent.CubeItemCache);
            var calculationWindow = new WpfHost(
                "vividCalculationsWindow",
                "Vivid Named Set Editor", 
                new CalculationsDialog(new CalculationsDialogViewModel(VividGlobals.VividAddIn.ContextManager, pivotTableEditor, CalculatedMemberType.CalculatedSet, calcViewModel.Calculation, parent, true, Cube.IsVertipaq)),
                true,
                0.85);

            Helper.ShowFormAsExcelChild(calculationWindow, false);
        }
        #endregion
    }
}
