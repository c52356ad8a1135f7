/*
 * Wraps a measure model for the cube tree and property grid. Nearly every property reads and
 * writes the underlying MeasureCache directly, so the view model keeps no copy of its own.
 * CreateViewModel picks the view model subtype from the model's runtime type. The constructor
 * wires two commands: one toggles the measure in the current layout's measures region, and one
 * changes implicit summarization and then resyncs the layout with the Excel PivotTable and the
 * cube lists. Under auto-filter, ShouldBeVisibleCheck keeps only the measure groups shared by
 * every dimension on rows and columns. That intersection lives in the static
 * MergedMeasureGroupList, which all instances share; it is built on demand and cleared after each
 * check unless CanChangeMeasureGroupList is false.
 */
using Ixvatro.Windows.Controls.ViewModel;
using Ixvatro.Vivid.Dialogs;
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.PresentationEngine;
using Ixvatro.Vivid.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Ixvatro.ReportInterface;
using Ixvatro.Vivid.InMemory;

namespace Ixvatro.Vivid.ViewModel
{
    /// <summary>
    /// A view model that wraps a measure item.
    /// </summary>
    public class MeasureCacheViewModel : CubeItemCacheViewModel
    {

        #region Singleton

        /// <summary>
        /// Creates a view model using the passed model.
        /// </summary>
        /// <param name="measureCache">The model.</param>
        /// <param name="logicalParent">The logical parent.</param>
        /// <param name="treeParent">The tree parent.</param>
        /// <returns>A view-model for the model.</returns>
        public static new MeasureCacheViewModel CreateViewModel(MeasureCache measureCache,
            ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            // The checks run in this order and the first matching type decides which view model is
            // built. A model that matches none of them falls through to a plain
            // MeasureCacheViewModel at the end.
            if (measureCache is Calculation)
                return CalculationViewModel.CreateViewModel(measureCache as Calculation, logicalParent, treeParent);

            if (measureCache is KpiElementCache)
                return KpiElementCacheViewModel.CreateViewModel(measureCache as KpiElementCache, logicalParent, treeParent);

            if (measureCache is MeasureGroupCache)
                return MeasureGroupCacheViewModel.CreateViewModel(measureCache as MeasureGroupCache, logicalParent, treeParent);

            if (measureCache is DisplayFolderCache)
                return DisplayFolderCacheViewModel.CreateViewModel(measureCache as DisplayFolderCache, logicalParent, treeParent);

            return new MeasureCacheViewModel(measureCache, logicalParent, treeParent);
        }

        /// <summary>
        /// Children will build themselves based on the passed model object.
        /// </summary>
        /// <param name="measureCache">The model object.</param>
        /// <param name="logicalParent">The view model parent.</param>
        private void InitializeViewModel(MeasureCache measureCache, ViewModelBase logicalParent)
        {
            // Every pass-through property below dereferences MeasureCache, so it must be set
            // before any of them is read.
            this.MeasureCache = measureCache;
            // The context menu name is a plain string assigned on every instance, including the
            // subclasses created through this constructor chain.
            this.ContextMenuName = "MeasureCacheContextMenu";
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the associated measure.
        /// </summary>
        [Browsable(false)]
        public MeasureCache MeasureCache { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this measure is visible.
        /// </summary>
        [DisplayName("Is Visible")]
        [Browsable(true)]
        public bool IsVisible
        {
            get
            {
                // Like every browsable property below, this reads the model directly. The setter
                // writes straight into MeasureCache and raises no change notification of its own,
                // so a property grid edit changes the model at once.
                return this.MeasureCache.IsVisible;
            }
            set
            {
                this.MeasureCache.IsVisible = value;
            }
        }

        /// <summary>
        /// Gets or sets the number format.
        /// </summary>
        [DisplayName("Number Format")]
        [Browsable(true)]
        public string NumberFormat
        {
            get
            {
                return this.MeasureCache.NumberFormat;
            }
            set
            {
                this.MeasureCache.NumberFormat = value;
            }
        }

        /// <summary>
        /// Gets or sets the associated calculation.
        /// </summary>
        [DisplayName("Associated Calculation")]
        [Browsable(true)]
        public Calculation AssociatedCalculation
        {
            get
            {
                return this.MeasureCache.AssociatedCalculation;
            }
            set
            {
                this.MeasureCache.AssociatedCalculation = value;
            }
        }

        /// <summary>
        /// Gets or sets the associated measure cache.
        /// </summary>
        [Browsable(true)]
        [DisplayName("Aliased Kpi")]
        public KpiElementCache AliasedKpi
        {
            get
            {
                return this.MeasureCache.AliasedKpi;
            }
            set
            {
                this.MeasureCache.AliasedKpi = value;
            }
        }

        /// <summary>
        /// Gets or sets the expression.
        /// </summary>
        [Browsable(true)]
        [DisplayName("Expression")]
        public string Expression
        {
            get
            {
                return this.MeasureCache.Expression;
            }
            set
            {
                this.MeasureCache.Expression = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this measure is local calculated.
        /// </summary>
        [Browsable(true)]
        [DisplayName("Is Local Calculated")]
        public bool IsLocalCalculated
        {
            get
            {
                return this.MeasureCache.IsLocalCalculated;
            }
            set
            {
                this.MeasureCache.IsLocalCalculated = value;
            }
        }

        /// <summary>
        /// Gets or sets the measure group.
        /// </summary>
        [DisplayName("Measure Group")]
        [Browsable(true)]
        public string MeasureGroup
        {
            get
            {
                return this.MeasureCache.MeasureGroup;
            }
            set
            {
                this.MeasureCache.MeasureGroup = value;
            }
        }

        /// <summary>
        /// Gets or sets the precision of this measure.
        /// </summary>
        [DisplayName("Numeric Precision")]
        [Browsable(true)]
        public int NumericPrecision
        {
            get
            {
                return this.MeasureCache.NumericPrecision;
            }
            set
            {
                this.MeasureCache.NumericPrecision = value;
            }
        }

        /// <summary>
        /// Gets or sets the scale of this measure.
        /// </summary>
        [DisplayName("Numeric Scale")]
        [Browsable(true)]
        public int NumericScale
        {
            get
            {
                return this.MeasureCache.NumericScale;
            }
            set
            {
                this.MeasureCache.NumericScale = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Measure"/> is enabled in a PivotTableLayout.
        /// </summary>
        [DisplayName("Pivot Table Layout")]
        [Browsable(true)]
        public PivotTableLayout PivotTableLayout
        {
            get
            {
                return this.MeasureCache.PivotTableLayout;
            }
            set
            {
                this.MeasureCache.PivotTableLayout = value;
            }
        }

        /// <summary>
        /// Gets or sets the units.
        /// </summary>
        [Browsable(true)]
        [DisplayName("Units")]
        public string Units
        {
            get
            {
                return this.MeasureCache.Units;
            }
            set
            {
                this.MeasureCache.Units = value;
            }
        }

        /// <summary>
        /// Gets or sets the should be visible.
        /// </summary>
        [Browsable(true)]
        [DisplayName("Should Be Visible")]
        public Visibility ShouldBeVisible
        {
            get
            {
                return this.MeasureCache.ShouldBeVisible;
            }
            set
            {
                this.MeasureCache.ShouldBeVisible = value;
            }
        }

        /// <summary>
        /// Gets or sets the calc function.
        /// </summary>
        [Browsable(true)]
        [DisplayName("Calculation Show As")]
        public PivotFieldCalculation CalculationShowAs
        {
            get
            {
                return this.MeasureCache.CalculationShowAs;
            }
            set
            {
                this.MeasureCache.CalculationShowAs = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of the data.
        /// </summary>
        [DisplayName("Data Type")]
        [Browsable(true)]
        public MeasureDataType DataType
        {
            get
            {
                return this.MeasureCache.DataType;
            }
            set
            {
                this.MeasureCache.DataType = value;
            }
        }

        /// <summary>
        /// Gets or sets the aggregation.
        /// </summary>
        [DisplayName("Aggregation")]
        [Browsable(true)]
        public AggregationType Aggregation
        {
            get
            {
                return this.MeasureCache.Aggregation;
            }
            set
            {
                this.MeasureCache.Aggregation = value;
            }
        }

        /// <summary>
        /// Gets the default number format.
        /// </summary>
        /// <value>
        /// The default number format.
        /// </value>
        [DisplayName("Default Number Format")]
        [Browsable(true)]
        public string DefaultNumberFormat
        {
            get
            {
                return this.MeasureCache.DefaultNumberFormat;
            }
            set
            {
                this.MeasureCache.DefaultNumberFormat = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this item is an implicit measure.
        /// </summary>
        [Browsable(true)]
        [DisplayName("Is Implicit")]
        public bool IsImplicit
        {
            get
            {
                return this.MeasureCache.IsImplicit;
            }
            set
            {
                this.MeasureCache.IsImplicit = value;
            }
        }

        /// <summary>
        /// Gets or sets the associated implicit dimension item.
        /// </summary>
        /// <value>
        /// The associated implicit dimension item.
        /// </value>
        [DisplayName("Associated Implicit Dimension Item")]
        [Browsable(true)]
        public string AssociatedImplicitDimensionItem
        {
            get
            {
                return this.MeasureCache.AssociatedImplicitDimensionItem;
            }
            set
            {
                this.MeasureCache.AssociatedImplicitDimensionItem = value;
            }
        }

        /// <summary>
        /// Gets or sets the implicit measure summarization type.
        /// </summary>
        /// <value>
        /// The implicit measure summarization type.
        /// </value>
        [Browsable(true)]
        [DisplayName("Implicit Measure Summarization Type")]
        public ImplicitMeasureSummarizationType ImplicitMeasureSummarizationType
        {
            get
            {
                return this.MeasureCache.ImplicitMeasureSummarizationType;
            }
            set
            {
                this.MeasureCache.ImplicitMeasureSummarizationType = value;
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the MeasureCacheViewModel class.
        /// </summary>
        /// <param name="measureCache">The measure.</param>
        /// <param name="logicalParent">The logical parent.</param>
        /// <param name="treeParent">The tree parent.</param>
        public MeasureCacheViewModel(MeasureCache measureCache, ViewModelBase logicalParent = null, ViewModelBase treeParent = null):
            base(measureCache, logicalParent, treeParent) 
        {
            // Both commands exist before InitializeViewModel runs. Their handlers only touch
            // MeasureCache or the layout when they execute, not when they are created.
            this.AddMeasureToLayoutCommand = new PermissionedCommand<MeasureCacheViewModel>(AddMeasureToLayoutExecute,
                AddMeasureToLayoutCanExecute);

            this.SummarizeChangeCommand = new PermissionedCommand<string>(SummarizeChangeExecute, SummarizeChangeCanExecute);

            // Runs last in the constructor, after the base constructor and the command setup, so
            // MeasureCache is assigned only at this point.
            this.InitializeViewModel(measureCache, logicalParent);
        }

        /// <summary>
        /// Shared by all instances: the measure groups common to every dimension on rows and
        /// columns, keyed by measure group name. Null means not yet computed, and
        /// ShouldBeVisibleCheck builds it on demand.
        /// </summary>
        public static Dictionary<string, MeasureGroupCache> MergedMeasureGroupList { get; set; }
        /// <summary>
        /// When false, ShouldBeVisibleCheck leaves MergedMeasureGroupList in place after each
        /// check, so one intersection can be reused for many items. The static constructor makes
        /// true the default, which clears the list after every measure group check.
        /// </summary>
        public static bool CanChangeMeasureGroupList { get; set; }

        static MeasureCacheViewModel()
        {
            // With the default of true, each check that reaches the intersection code rebuilds the
            // list from the current rows and columns.
            CanChangeMeasureGroupList = true;
        }

        public PermissionedCommand<string> SummarizeChangeCommand { get; set; }

        /// <summary>
        /// Summarize change.
        /// </summary>
        /// <param name="summarizationType">The summarization type.</param>
        public void SummarizeChangeExecute(string summarizationType)
        {
            // The string is converted to the summarization enum and applied before the syncs
            // below, so both sync targets see the new type.
            Helper.ChangeImplicitMeasureSummarizationType(this, AttributeItem.ConvertToImplicitMeasureSummarizationType(summarizationType));

            // Two syncs run from the same current layout: the first updates the Excel PivotTable,
            // and the second updates the cube cache lists.
            this.MeasureCache.Cube.PivotTableManager.CurrentLayout.Sync(this.MeasureCache.Cube.PivotTableManager.PivotTableExcel, PivotTableUpdatee.PivotTable);
            this.MeasureCache.Cube.PivotTableManager.CurrentLayout.Sync(this.MeasureCache.Cube.PivotTableManager.PivotTableExcel, PivotTableUpdatee.CubeCacheList);

            // Both the dimension and the measure lists are notified after the sync, so items of
            // either kind re-evaluate their state.
            this.MeasureCache.Cube.PivotTableManager.CubeCache.ChangeNotifyDimensions();
            this.MeasureCache.Cube.PivotTableManager.CubeCache.ChangeNotifyMeasures();
        }

        /// <summary>
        /// Summarize change can execute.
        /// </summary>
        /// <param name="summarizationType">The summarization type.</param>
        /// <returns></returns>
        public bool SummarizeChangeCanExecute(string summarizationType)
        {
            // Always enabled, whatever summarization string is passed.
            return true;
        }

        /// <summary>
        /// Gets or sets the move to next position command.
        /// </summary>
        public PermissionedCommand<MeasureCacheViewModel> AddMeasureToLayoutCommand { get; set; }

        /// <summary>
        /// Executes the move to next position command.
        /// </summary>
        /// <param name="measure">The measure to move to next position.</param>
        public void AddMeasureToLayoutExecute(MeasureCacheViewModel measure)
        {
            // Toggle: the measure is looked up by name in the current layout's measures region. If
            // it is there, it is removed by name; otherwise it is added.
            if (measure.Cube.PivotTableManager.CurrentLayout.IsFieldInMeasures(measure.Name))
                // if measure is in MeasuresRegion, we remove it
                measure.Cube.PivotTableManager.CurrentLayout.MeasuresRegion.RemoveItem(measure.Name);
            else
            {
                // If adding throws CacheViewModelItemNotAddedException, the same item is removed
                // again from the region's collection. Any other exception propagates to the
                // caller.
                try
                {
                    // else measure is not in MeasuresRegion, we add it
                    measure.Cube.PivotTableManager.CurrentLayout.MeasuresRegion.Items.Add(this);
                }
                catch (CacheViewModelItemNotAddedException)
                {
                    measure.Cube.PivotTableManager.CurrentLayout.MeasuresRegion.Items.Remove(this);
                }
            }
            // Runs after either branch, so this item is re-notified whether it was just added or
            // removed.
            this.ChangeNotify();
        }

        /// <summary>
        /// Determines whether this instance add measure to layout can execute the specified measure.
        /// </summary>
        /// <param name="measure">The measure.</param>
        /// <returns>
        ///  <c>true</c> if this instance add measure to layout can execute the specified measure; otherwise, <c>false</c>.
        /// </returns>
        public bool AddMeasureToLayoutCanExecute(MeasureCacheViewModel measure)
        {
            // Always enabled, whatever measure is passed.
            return true;
        }



        /// <summary>
        /// Computes the intersection of the lists of measure groups for all items on rows/columns
        /// and stores it in <see cref="MergedMeasureGroupList"/>.
        /// </summary>
        /// <param name="rowsOrCols">The rows or cols.</param>
        /// <param name="cube">The cube.</param>
        public static void MeasureGroupIntersection(ObservableCollection<DimensionItemCacheViewModel> rowsOrCols, CubeCache cube)
        {
            // Each item on the axis narrows MergedMeasureGroupList to the groups its dimension
            // also has. Because the list is static and is only started when it is null, calling
            // this for rows and then for columns intersects across both axes. Example: dimension A
            // has {Sales, Stock} and dimension B has {Sales, Budget}; after A the list is {Sales,
            // Stock}, and after B it is {Sales}. Items whose dimension is not found, or has no
            // measure groups, are skipped and do not narrow the list.
            foreach (DimensionItemCacheViewModel dimensionItemVM in rowsOrCols)
            {
                // Within any set, all items have the same related measure groups, so the intersection
                // runs on the measure group list of the item's dimension.
                Dictionary<string, MeasureGroupCache> localMeasureGroupList = new Dictionary<string, MeasureGroupCache>();

                // Any exception for one item is swallowed and that item is skipped. The shared
                // list is only assigned as the last step, so an exception leaves it as it was
                // before that item.
                try
                {
                    // A null dimension string skips the item.
                    string dimension = Helper.GetDimensionString(dimensionItemVM.Name);
                    if (dimension == null) continue;
                    // Get the DimensionCache for the DimensionItem on the Rows, or null if the item is a measure group.
                    DimensionCache dimensionCache = cube.Dimensions.FirstOrDefault(dimensionCache1 => dimensionCache1.Name == dimension);
                    // A dimension name with no match in cube.Dimensions also skips the item.
                    if (dimensionCache == null) continue;

                    // OK, we are NOT a measure group, but we do not have linked measure groups.  Treat this specially.
                    // A result of this is that if the user chooses 3 dimensions, one of which does not have 
                    // any linked measure groups, none of the measure groups will ever be shown. (Unless they are KPIs which exist regardless)
                    if (dimensionCache.MeasureGroups.Count == 0) continue;
                    //compute exportmeasuregrouplist for this dimension
                    foreach (MeasureGroupCache measureGroupCache in dimensionCache.MeasureGroups)
                    {
                        // Groups whose Measures collection is null are left out, so they can never
                        // survive the intersection. A later group with the same name overwrites an
                        // earlier one.
                        if (measureGroupCache.Measures != null)
                            localMeasureGroupList[measureGroupCache.MeasureGroupName] = measureGroupCache;
                    }
                    // The first item that contributes starts the list as is; it is not intersected
                    // with anything.
                    if (MergedMeasureGroupList == null)
                    {
                        MergedMeasureGroupList = localMeasureGroupList;
                    }
                    else
                    {
                        //This is where the measure list intersection happens
                        Dictionary<string, MeasureGroupCache> updatedMeasureGroupList = new Dictionary<string, MeasureGroupCache>();
                        // Only names present in both dictionaries are kept. Each kept value comes
                        // from the current dimension's dictionary.
                        foreach (string key in MergedMeasureGroupList.Keys)
                        {
                            MeasureGroupCache value;
                            if (localMeasureGroupList.TryGetValue(key, out value))
                                updatedMeasureGroupList[key] = value;
                        }
                        // A fresh dictionary replaces the shared one, rather than the shared one
                        // being edited while its keys are enumerated.
                        MergedMeasureGroupList = updatedMeasureGroupList;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Compute whether or not the measure ought to be in the overlay, based on the measures already in the measures region
        /// </summary>
        /// <returns>Whether or not the measure is in the overlay</returns>
        protected override bool GetIsInOverlay()
        {
            if (Cube == null || Cube.PivotTableManager == null || Cube.PivotTableManager.CurrentLayout == null)
            {
                return false;
            }

            // Scans the current layout's measures region and skips measure group entries. Three
            // cases put this item in the overlay: a region item with the same Name; a KPI in the
            // region whose aliased measure has this item's NonUniqueName; or a region item whose
            // AliasedKpi has this item's NonUniqueName.
            foreach (MeasureCacheViewModel measureCacheViewModel in Cube.PivotTableManager.CurrentLayout.MeasuresRegion.Items)
                if (!(measureCacheViewModel is MeasureGroupCacheViewModel))
                {
                    if (measureCacheViewModel.Name.Equals(this.Name))
                        return true;

                    // The KPI case guards against a null AliasedMeasure and an empty NonUniqueName
                    // before comparing names.
                    if (measureCacheViewModel is KpiElementCacheViewModel &&
                        ((KpiElementCacheViewModel) measureCacheViewModel).AliasedMeasure != null &&
                        !string.IsNullOrEmpty(((KpiElementCacheViewModel) measureCacheViewModel).AliasedMeasure.NonUniqueName) &&
                        (((KpiElementCacheViewModel)measureCacheViewModel).AliasedMeasure).NonUniqueName.Equals(this.NonUniqueName))
                        return true;

                    // This is the reverse link: a plain measure in the region that aliases a KPI,
                    // matched against this item.
                    if (measureCacheViewModel.AliasedKpi != null &&
                        measureCacheViewModel.AliasedKpi.NonUniqueName.Equals(this.NonUniqueName))
                        return true;
                }
            // No region item matched by name or by alias in either direction.
            return false;
        }

        /// <summary>
        /// Determines whether this instance should be visible.
        /// </summary>
        /// <returns>
        /// Value indicating whether this instance should be visible.
        /// </returns>
        public override Visibility ShouldBeVisibleCheck()
        {
            // IsInOverlay is recomputed on every call, ahead of all the early returns below.
            IsInOverlay = GetIsInOverlay();
            // Without a cube, a pivot table manager or a current layout there is nothing to filter
            // against, so the item shows.
            if (this.Cube == null || Cube.PivotTableManager == null || Cube.PivotTableManager.CurrentLayout == null)
                return Visibility.Visible;

            //deleted item may not be in currentLayout.MeasuresRegion.Items, 
            //we need to hide it from measures deleted explicitly or as child of deleted measure group
            if (Hidden && VividAddIn.HideDeletedItemsMode)
                return Visibility.Collapsed;

            // Auto-filter defaults to off. When the manager has no CubeCache, a message box is
            // shown and the check goes on with filtering off.
            bool isAutoFilter = false;
            if (Cube.PivotTableManager.CubeCache != null)
            {
                isAutoFilter = Cube.PivotTableManager.CubeCache.IsAutoFilter;
            }
            else
            {
                MessageBox.Show("Layout does not have a PivotTable editor.  Contact support@helpdesk.example.");
            }

            //hide measure groups with no measures
            MeasureGroupCacheViewModel mgCacheViewModel = this as MeasureGroupCacheViewModel;
            // A measure group view model with no children is hidden, whether or not auto-filter is
            // on.
            if (mgCacheViewModel != null && this.Children.Count == 0)
                return Visibility.Collapsed;

            // The finally block runs after every return inside this try, and clears the shared
            // intersection there when CanChangeMeasureGroupList is true. The next measure group
            // check then rebuilds it from the current rows and columns.
            try
            {
                if (isAutoFilter)
                {
                    // Under auto-filter only measure groups are filtered. Plain measures, KPI
                    // measure groups and the group named "Values" always show.
                    if (mgCacheViewModel == null)
                        return Visibility.Visible;

                    // if we are a KpiMeasureGroupCache, we must always be visible.
                    if (this is KpiMeasureGroupCacheViewModel)
                        return Visibility.Visible;

                    // this is a hack to fix an issue with derived measure groups
                    // that are visibility-dependent on a measure group not to be
                    // hidden.  So here we are always going to make the 'Values'
                    // virtual measure group go visible all the time.  Ideally 
                    // this should be done with subposition  post-analysis, but 
                    // this saves time at the moment.
                    if (this.Name == "Values")
                        return Visibility.Visible;

                    // Rows and columns come from the current layout. The dimension items in them
                    // drive the intersection below.
                    ObservableCollection<DimensionItemCacheViewModel> rows =
                        Cube.PivotTableManager.CurrentLayout.RowsRegion.Items;
                    ObservableCollection<DimensionItemCacheViewModel> cols =
                        Cube.PivotTableManager.CurrentLayout.ColumnsRegion.Items;

                    // The intersection is built only when no list exists: rows first, then
                    // columns, both feeding into the same static list. If
                    // CanChangeMeasureGroupList is false and a list already exists, it is reused
                    // without looking at the current axes.
                    if (MergedMeasureGroupList == null)
                    {
                        MeasureGroupIntersection(rows, Cube);
                        MeasureGroupIntersection(cols, Cube);
                    }

                    // if our list has unusual properties (such as zero entries, etc) we
                    // want to show all the measure groups as they may not be accurate.
                    if (MergedMeasureGroupList != null)
                    {
                        // Only measure groups in the intersection stay visible.
                        foreach (MeasureGroupCache measureGroupCache in MergedMeasureGroupList.Values)
                            if ((this is MeasureGroupCacheViewModel) && measureGroupCache.MeasureGroupName ==
                                ((MeasureGroupCacheViewModel)this).MeasureGroupName)
                                return Visibility.Visible;
                        // No entry in the intersection matched this group's name, so the group is
                        // collapsed. An empty intersection therefore hides every filtered measure
                        // group. A null list, where no row or column item contributed, shows them
                        // all.
                        return Visibility.Collapsed;
                    }
                    else
                        return Visibility.Visible;
                }
            }
            finally
            {
                // Runs after every return inside the try block, so each measure group check that
                // uses the list leaves it null for the next item.
                if (CanChangeMeasureGroupList) MergedMeasureGroupList = null;
            }
            // Reached only when auto-filter is off and none of the earlier checks returned.
            return Visibility.Visible;
        }

        /// <summary>
        /// Edits the measure.
        /// </summary>
        /// <param name="pivotTableEditor">The pivot table editor.</param>
        /// <param name="selectedItemParent">The selected item parent.</param>
        internal void EditMeasure(PivotTableEditor pivotTableEditor, CubeItemCacheViewModel selectedItemParent)
        {
            // A measure that is not already a calculation is wrapped in a new Calculation built
            // from its MeasureCache, with no parents, just to feed the dialog.
            CalculationViewModel calc = this as CalculationViewModel ?? new CalculationViewModel(new Calculation(this.MeasureCache), null, null);

            // The shared InCalculation flag is set before the dialog view model is constructed.
            CubeCacheViewModel.InCalculation = true;
            // The insert location comes from this item's cube item and the selected parent's cube
            // item; a null parent is passed through as null.
            CalculationsDialogViewModel cdvm = new CalculationsDialogViewModel(VividGlobals.VividAddIn.ContextManager,
                pivotTableEditor,                       //pivot table editor for dialog
                CalculatedMemberType.CalculatedMember,            //Edit Measure uses logic optimized for a Measure
                calc.Calculation,                       //Pass "this" measure on to Edit Measures
                Helper.LocationInPteToInsert(this.CubeItemCache, selectedItemParent == null ? null : selectedItemParent.CubeItemCache),
                true,                                   //Layout -- i.e. don't open existing cal, rather open foreground one from which edit was launched
                Cube.IsVertipaq);
            // The dialog is hosted in a WpfHost and shown as a child window of Excel.
            WpfHost host = new WpfHost("vividCalculationsWindow", "Calculations Editor", new CalculationsDialog(cdvm), true, 0.85);
            Helper.ShowFormAsExcelChild(host, false);
        }
    }
}
