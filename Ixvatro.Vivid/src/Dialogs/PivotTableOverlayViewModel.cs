/*
 * Backs the overlay panel that edits the cube pivot table currently selected in the workbook. When
 * the context manager reports a new current pivot table, the handler takes that table's cube and
 * current layout, syncs the layout with the live pivot table, and then binds the layout's row,
 * column, filter, measure and slicer item collections to the properties here. Derived lists such
 * as RowsAndColumns and NonUsedTimeDimensions are rebuilt on every read, so the code raises
 * PropertyChanged for their names whenever their inputs change. Commands for "show values as",
 * time measures and hiding the overlay act on SelectedItem or SelectedItems and write through to
 * the pivot field or to the editor's view model.
 */
namespace Ixvatro.Vivid.Dialogs
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Ixvatro.Utility;
    using Ixvatro.Vivid.Model;
    using Ixvatro.Vivid.PresentationEngine;
    using Ixvatro.Vivid.Properties;
    using Ixvatro.Vivid.Transforms;
    using Ixvatro.Vivid.Utility;
    using Ixvatro.Vivid.ViewModel;
    using PivotFieldCalculation = Ixvatro.ReportInterface.PivotFieldCalculation;

    public class PivotTableOverlayViewModel : INotifyPropertyChanged, IContextSensitiveHelpProvider
    {
        /// <summary>
        /// Backing value for PageFilterVisibility; the getter overrides it with Collapsed for an
        /// empty application version or for version "12.0".
        /// </summary>
        private Visibility _pageFilterVisibility;
        private PivotTableLayout _pivotTableLayout;
        /// <summary>
        /// A single instance is reused and refilled by the NonUsedTimeDimensions getter, so
        /// bindings keep one collection reference.
        /// </summary>
        private readonly ObservableCollection<DimensionItemCache> _nonUsedtimeDimensions = new ObservableCollection<DimensionItemCache>();
        private ObservableCollection<DimensionItemCacheViewModel> _rows;
        private ObservableCollection<DimensionItemCacheViewModel> _columns;
        private ObservableCollection<MeasureCacheViewModel> _values;
        private ObservableCollection<DimensionItemCacheViewModel> _filters;
        private ObservableCollection<DimensionItemCacheViewModel> _slicers;
        /// <summary>
        /// Reused and refilled on every read of RowsAndColumns.
        /// </summary>
        private readonly ObservableCollection<ShowAsItem> _rowsAndColumns = new ObservableCollection<ShowAsItem>();
        private CubeCacheViewModel _cube;
        private bool _isVisibleNotify;
        private CubeItemCacheViewModel _selectedItem;
        private readonly ObservableCollection<MeasureCacheViewModel> _selectedItems = new ObservableCollection<MeasureCacheViewModel>();

        public PivotTableOverlayViewModel()
        {
            // The editor is taken from the add-in globals before the region collections are
            // created, because the Rows setter below raises NonUsedTimeDimensions, and that getter
            // goes through PivotTableEditor.ViewModel.
            PivotTableEditor = VividGlobals.VividAddIn.PivotTableEditor;
            VividGlobals.VividAddIn.ContextManager.CurrentPivotTableChanged += ContextManager_CurrentPivotTableChanged;

            VividGlobals.VividAddIn.ApplicationInterface.SheetPivotTableUpdate += this.ApplicationInterface_SheetPivotTableUpdate;

            // The collections start empty so that bindings see non-null lists before any layout is
            // assigned; the PivotTableLayout setter later replaces them with the layout's own
            // region collections.
            Rows = new ObservableCollection<DimensionItemCacheViewModel>();
            Columns = new ObservableCollection<DimensionItemCacheViewModel>();
            Filters = new ObservableCollection<DimensionItemCacheViewModel>();
            Slicers = new ObservableCollection<DimensionItemCacheViewModel>();
            Values = new ObservableCollection<MeasureCacheViewModel>();

            HideOverlayCommand = new PermissionedCommand<object>(HideOverlayExecute, HideOverlayCanExecute);
            SetShowAsCommand = new PermissionedCommand<object>(SetShowAsExecute, SetShowAsCanExecute);
            AddTimeDimensionCommand = new PermissionedCommand<object>(AddTimeDimensionExecute, AddTimeDimensionCanExecute);
            AddPeriodToDateCommand = new PermissionedCommand<object>(AddPeriodToDateExecute, AddPeriodToDateCanExecute);
            ParallelPeriodCommand = new PermissionedCommand<object>(ParallelPeriodExecute, ParallelPeriodCanExecute);
            RollingResultCommand = new PermissionedCommand<object>(RollingResultExecute, RollingResultCanExecute);

            // The periods list is built once here and rebuilt on each pivot table update event.
            PivotTableEditor.ViewModel.ConstructPeriodsList();
        }

        private void ApplicationInterface_SheetPivotTableUpdate(Ixvatro.ReportInterface.Worksheet sender, Ixvatro.ReportInterface.PivotTable target)
        {
            // Updates are ignored while the enhanced editor is turned off in settings, or when the
            // updated table's pivot cache is not OLAP.
            if (Settings.Default.DisableVividPte || !target.PivotCache().IsOlap)
            {
                return;
            }

            this.PivotTableEditor.ViewModel.ConstructPeriodsList();
            // RowsAndColumns is rebuilt on read, so raising its name makes bound lists pick up the
            // fields after the pivot table refresh.
            this.OnPropertyChanged("RowsAndColumns");
        }

        public static ObservableCollection<Ixvatro.Vivid.ContextMenuItem> CrossDrillMenuItems
        {
            get
            {
                // Builds the cross-drill menu root with no target item and an empty name, and
                // exposes only its children.
                return CrossDrill.CreateCrossDrillMenuItems(null, string.Empty).Children;
            }
        }

        public static string FilterSlicerLabelText
        {
            get
            {
                var version = VividGlobals.GlobalProperties.ApplicationVersion;

                // Example: an empty version or "12.0" gives "Filters"; any other version string
                // gives "Slicers/Filters".
                return (string.IsNullOrEmpty(version) || version == "12.0") ? "Filters" : "Slicers/Filters";
            }
        }

        public Visibility PageFilterVisibility
        {
            get
            {
                var version = VividGlobals.GlobalProperties.ApplicationVersion;

                // The version checks come before the stored value, so the setter's value has no
                // visible effect for those versions.
                if (string.IsNullOrEmpty(version))
                {
                    return Visibility.Collapsed;
                }

                if (version == "12.0")
                {
                    return Visibility.Collapsed;
                }

                return _pageFilterVisibility;
            }

            set
            {
                // The comparison uses the stored field, not the getter, so a value equal to the
                // forced Collapsed still gets stored when it differs from the field.
                if (value == _pageFilterVisibility)
                {
                    return;
                }

                _pageFilterVisibility = value;

                this.OnPropertyChanged("PageFilterVisibility");
            }
        }

        public ObservableCollection<DimensionItemCache> NonUsedTimeDimensions
        {
            get
            {
                // Get All Dimensions that are of Time Product Type
                var timeDimensions = this.PivotTableEditor.ViewModel.GetAllDimensionsOfType(DimensionCacheType.Time);

                // Go through all Time Dimensions and get all of their attributes as well using the cube DimensionItem Tree
                var allTimeAttributes = GetAllRealDescendentsFromDimensions(timeDimensions);

                // Go through all of those attributes and figure out which ones are not currently being used
                var nonUsedTimeAttributes = GetNonUsedItems(allTimeAttributes);

                // The shared collection is cleared and refilled on each read; nothing else writes
                // to it.
                _nonUsedtimeDimensions.Clear();
                foreach (var item in nonUsedTimeAttributes)
                {
                    _nonUsedtimeDimensions.Add(item);
                }

                return _nonUsedtimeDimensions;
            }
        }

        /// <summary>
        /// The pivot table layout.
        /// </summary>
        public PivotTableLayout PivotTableLayout
        {
            get
            {
                return _pivotTableLayout;
            }

            set
            {
                // A null layout is stored, but the region collections and Cube keep their previous
                // values and no notification is raised.
                if (value != _pivotTableLayout)
                {
                    _pivotTableLayout = value;

                    if (_pivotTableLayout == null)
                    {
                        return;
                    }

                    // The layout's own region collections are bound directly, so edits made
                    // through the layout regions show up here without copying.
                    Rows = _pivotTableLayout.RowsRegion.Items;
                    Columns = _pivotTableLayout.ColumnsRegion.Items;
                    Filters = _pivotTableLayout.FiltersRegion.Items;
                    Values = _pivotTableLayout.MeasuresRegion.Items;
                    Slicers = _pivotTableLayout.SlicersRegion.Items;

                    // Cube is set after the collections so that its Cube and Measures
                    // notifications follow the region changes.
                    Cube = _pivotTableLayout.PivotTableManager.CubeCache;

                    OnPropertyChanged("PivotTableLayout");
                }
            }
        }

        public static string FilterNoAccept
        {
            get
            {
                return "NamedDimensionSet";
            }
        }

        public ObservableCollection<DimensionItemCacheViewModel> Rows
        {
            get
            {
                return _rows;
            }

            private set
            {
                if (value != _rows)
                {
                    // On the first assignment the previous collection is null, so removing the
                    // handler throws; the catch only writes the stack trace and lets the
                    // assignment continue.
                    try
                    {
                        Rows.CollectionChanged -= this.RowsColumnsFiltersCollectionChanged;
                    }
                    catch (Exception e)
                    {
                        System.Diagnostics.Debug.WriteLine(e.StackTrace);
                    }

                    _rows = value;

                    this.OnPropertyChanged("Rows");

                    // Rows, Columns and Filters get a collection-changed handler that raises
                    // NonUsedTimeDimensions.
                    Rows.CollectionChanged += this.RowsColumnsFiltersCollectionChanged;

                    OnPropertyChanged("NonUsedTimeDimensions");
                }
            }
        }

        private void RowsColumnsFiltersCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.OnPropertyChanged("NonUsedTimeDimensions");
        }

        public ObservableCollection<DimensionItemCacheViewModel> Columns
        {
            get
            {
                return _columns;
            }

            private set
            {
                if (value != _columns)
                {
                    if (_columns != null)
                    {
                        _columns.CollectionChanged -= this.RowsColumnsFiltersCollectionChanged;
                    }

                    _columns = value;

                    _columns.CollectionChanged += this.RowsColumnsFiltersCollectionChanged;

                    this.OnPropertyChanged("Columns");

                    OnPropertyChanged("NonUsedTimeDimensions");
                }
            }
        }

        public ObservableCollection<MeasureCacheViewModel> Values
        {
            get
            {
                return _values;
            }

            private set
            {
                if (value != _values)
                {
                    _values = value;

                    this.OnPropertyChanged("Values");
                }
            }
        }

        public ObservableCollection<DimensionItemCacheViewModel> Filters
        {
            get
            {
                return _filters;
            }

            private set
            {
                if (value != _filters)
                {
                    if (_filters != null)
                    {
                        _filters.CollectionChanged -= this.RowsColumnsFiltersCollectionChanged;
                    }

                    _filters = value;

                    _filters.CollectionChanged += this.RowsColumnsFiltersCollectionChanged;

                    this.OnPropertyChanged("Filters");

                    OnPropertyChanged("NonUsedTimeDimensions");
                }
            }
        }

        public ObservableCollection<DimensionItemCacheViewModel> Slicers
        {
            get
            {
                return _slicers;
            }

            private set
            {
                if (value != _slicers)
                {
                    _slicers = value;

                    this.OnPropertyChanged("Slicers");

                    OnPropertyChanged("NonUsedTimeDimensions");
                }
            }
        }

        public ObservableCollection<ShowAsItem> RowsAndColumns
        {
            get
            {
                // Order of the result is all row entries first, then all column entries, each in
                // region order.
                _rowsAndColumns.Clear();

                BuildRowsColumnsList(Rows);
                BuildRowsColumnsList(Columns);

                return _rowsAndColumns;
            }
        }

        /// <summary>
        /// Adds one ShowAsItem per plain dimension item and one per level of each hierarchy,
        /// filling each with its visible members for use as base items.
        /// </summary>
        private void BuildRowsColumnsList(ObservableCollection<DimensionItemCacheViewModel> list)
        {
            foreach (var dimItem in list)
            {
                // If this is a hierarchy, then figure out its parent dimension
                var hierarchyItem = dimItem as HierarchyCacheViewModel;

                if (hierarchyItem == null)
                {
                    // This is a dimension item
                    var newShowAsDimensionItem = new ShowAsItem(dimItem.Name, dimItem.Caption);
                    newShowAsDimensionItem.PopulateWithAllVisibleItems(dimItem.DimensionItemCache);
                    this._rowsAndColumns.Add(newShowAsDimensionItem);
                }
                else
                {
                    foreach (var level in hierarchyItem.Levels)
                    {
                        // The "(All)" level is matched by caption. Example: a hierarchy with
                        // levels (All), Year and Month adds two entries, Year and Month.
                        if (level.Caption == "(All)")
                        {
                            continue;
                        }

                        // This is a level item
                        var newShowAsLevelItem = new ShowAsItem(level.NonUniqueName, level.Caption);
                        newShowAsLevelItem.PopulateWithAllVisibleItems(level.LevelCache);
                        this._rowsAndColumns.Add(newShowAsLevelItem);
                    }
                }
            }
        }

        public CubeCacheViewModel Cube
        {
            get
            {
                // Lazily falls back to the current context's pivot table cube when no cube has
                // been set yet.
                if (_cube != null)
                {
                    return _cube;
                }

                if (VividGlobals.VividAddIn.ContextManager != null &&
                    VividGlobals.VividAddIn.ContextManager.CurrentContext != null &&
                    VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable != null &&
                    VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache != null)
                {
                    _cube = VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache;
                    // Notifications are raised from inside the getter when the lazy lookup
                    // succeeds, so a binding reading Cube may be re-triggered once.
                    OnPropertyChanged("Cube");
                    // Measures is raised alongside Cube because bindings for it depend on the
                    // cube.
                    OnPropertyChanged("Measures");
                }

                return _cube;
            }

            set
            {
                if (_cube == value)
                {
                    return;
                }

                _cube = value;

                OnPropertyChanged("Cube");
                OnPropertyChanged("Measures");
            }
        }

        public PivotTableEditor PivotTableEditor
        {
            get;
            set;
        }

        public bool IsVisibleNotify
        {
            get
            {
                return _isVisibleNotify;
            }

            set
            {
                if (value != _isVisibleNotify)
                {
                    _isVisibleNotify = value;
                    OnPropertyChanged("IsVisibleNotify");
                }
            }
        }

        public CubeItemCacheViewModel SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    OnPropertyChanged("SelectedItem");
                    // The context menu depends on the selected item, so its name is raised
                    // together with SelectedItem.
                    OnPropertyChanged("ContextMenuForSelectedItem");
                }
            }
        }

        public ObservableCollection<MeasureCacheViewModel> SelectedItems
        {
            get
            {
                return _selectedItems;
            }
        }

        public ContextMenu ContextMenuForSelectedItem
        {
            get
            {
                if (SelectedItem == null)
                {
                    return null;
                }

                // Only measures get a context menu; any other selection, or none, yields null.
                if (!(SelectedItem is MeasureCacheViewModel))
                {
                    return null;
                }

                // The menu is looked up by the item's ContextMenuName, with the cube's overlay and
                // this view model passed to Helper.GetContextMenu.
                return Helper.GetContextMenu(SelectedItem.ContextMenuName, this.Cube.PivotTableOverlay, this);
            }
        }

        private void ContextManager_CurrentPivotTableChanged(object sender, EventArgs e)
        {
            if (Settings.Default.DisableVividPte)
            {
                return;
            }

            if (VividGlobals.VividAddIn.ContextManager != null &&
                VividGlobals.VividAddIn.ContextManager.CurrentContext != null &&
                VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable != null &&
                VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache != null)
            {
                // Cube must be set before the layout, because the layout is read from the cube's
                // PivotTableManager.
                Cube = VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache;
                PivotTableLayout = Cube.PivotTableManager.CurrentLayout;
                // Sync brings the layout into line with the live pivot table before the overlay is
                // shown; it runs after the layout assignment so that the bound region collections
                // receive the synced items.
                PivotTableLayout.Sync(
                    Cube.PivotTableManager.PivotTableExcel,
                    PivotTableUpdatee.CubeCacheList);

                if (this.PivotTableEditor != null)
                {
                    // Applies the editor's current overlay setting to the newly selected cube.
                    Cube.SetPivotTableOverlayVisibility(this.PivotTableEditor.OverlayVisibility);
                }
            }

            // Raised even when no cube is available, so the show-as list is re-read on every
            // switch.
            OnPropertyChanged("RowsAndColumns");
        }

        public PermissionedCommand<object> AddTimeDimensionCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Method to add a time dimension item to the region of the drop zone it was picked from
        /// </summary>
        /// <param name="parameter">menu item that was clicked</param>
        public void AddTimeDimensionExecute(object parameter)
        {
            try
            {
                // The parameter must be a MenuItem whose Tag is the ListBox of the drop zone it
                // came from; the ListBox name picks the target region.
                var menuItem = parameter as MenuItem;
                var defaultRegionName = (menuItem.Tag as ListBox).Name;

                // Pick a region based on the DataContext
                var headerAsViewModle = menuItem.Header as DimensionItemCacheViewModel;
                // The header can be either a view model or the raw cache item; the view model is
                // unwrapped to its DimensionItemCache.
                var headerAsCache = menuItem.Header as DimensionItemCache;

                if ((headerAsCache == null) && (headerAsViewModle != null))
                {
                    headerAsCache = headerAsViewModle.DimensionItemCache;
                }

                // Any drop zone other than rowDropZone or columnDropZone adds the item to the
                // filters region.
                DimensionItemRegion regionToAddTo = _pivotTableLayout.FiltersRegion;

                if (defaultRegionName == "rowDropZone")
                {
                    regionToAddTo = _pivotTableLayout.RowsRegion;
                }
                else if (defaultRegionName == "columnDropZone")
                {
                    regionToAddTo = _pivotTableLayout.ColumnsRegion;
                }

                // Inserts at index 0, so the new time item becomes the first field of the region.
                regionToAddTo.AddViewModelItemToLayout(headerAsCache, 0);
            }
            catch (NullReferenceException)
            {
                // Clicked on one that doesnt have a Dimension Item Cache (ie, all)
            }
        }

        /// <summary>
        /// Check if AddTimeDimension is valid
        /// </summary>
        /// <param name="showAsString">string of the ShowAs</param>
        /// <returns>bool if can execute</returns>
        public bool AddTimeDimensionCanExecute(object showAsString)
        {
            return true;
        }

        public PermissionedCommand<object> SetShowAsCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Method to set the Show As property in the current measure
        /// </summary>
        /// <param name="showAs">new show as</param>
        public void SetShowAsExecute(object showAs)
        {
            // Determine what the selected item is
            var selectedItem = SelectedItem as MeasureCacheViewModel;

            if (selectedItem == null)
            {
                return;
            }

            // Get the pivot field for that measure name
            var pField = selectedItem.MeasureCache.GetPivotField();

            // The only reason this should ever be null is if you selected a CalcMeasure
            if (pField == null)
            {
                return;
            }

            // Determine if showAs is a string or a list item
            var showAsString = showAs as string;

            // A plain string parameter only sets the calculation type; the base field and base
            // item stay as they were.
            if (showAsString != null)
            {
                selectedItem.CalculationShowAs = GetPivotFieldCalculation(showAsString);
                pField.Calculation = selectedItem.CalculationShowAs;
                return;
            }

            var item = showAs as MenuItem;

            // For the MenuItem path, the Header is the ShowAsItem chosen as base item and the Tag
            // holds the calculation name.
            var listItem = item.Header as ShowAsItem;

            // Figure out the item's dimension
            var itemName = Helper.GetLevelWithHierarchyName(listItem.Name);

            string baseFieldName;

            // A null result from GetLevelWithHierarchyName sends the name down the attribute path:
            // the name is stripped, looked up in the cube's symbol table, and that item's pivot
            // field name becomes the base field.
            if (itemName == null)
            {
                // We are working with a relationship, so get the alties
                var strippedItemText = Helper.GetAttributeNameAfterStrippingAmpersand(listItem.Name);

                if (strippedItemText == null)
                {
                    return;
                }

                var dimension = selectedItem.Cube.SymbolTable[strippedItemText].FirstOrDefault() as CubeItemCache;

                if (dimension == null)
                {
                    return;
                }

                baseFieldName = dimension.GetPivotField().Name;
            }
            else
            {
                // Otherwise the name resolves to a level in the symbol table, and the level's Name
                // becomes the base field; any failed lookup leaves the pivot field unchanged.
                var level = selectedItem.Cube.SymbolTable[itemName].FirstOrDefault() as LevelCache;

                if (level == null)
                {
                    return;
                }

                baseFieldName = level.Name;
            }

            selectedItem.CalculationShowAs = GetPivotFieldCalculation((string)item.Tag);
            // Application events are disabled and the pivot table is put into manual update while
            // the three pivot field properties are written, so the table is not refreshed and the
            // update handler does not run between partial settings.
            VividGlobals.VividAddIn.ApplicationInterface.EnableEvents = false;
            try
            {
                selectedItem.MeasureCache.Cube.PivotTableManager.PivotTableExcel.ManualUpdate = true;
                // Calculation is written before BaseField and BaseItem, which are only meaningful for
                // calculations that use a base.
                pField.Calculation = selectedItem.CalculationShowAs;
                pField.BaseField = baseFieldName;
            
                try
                {
                    // Errors setting BaseItem are swallowed, so the calculation and base field are
                    // still applied when the item name is not accepted.
                    pField.BaseItem = listItem.Name;
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                // Restored in reverse order of the earlier settings.
                selectedItem.MeasureCache.Cube.PivotTableManager.PivotTableExcel.ManualUpdate = false;
                VividGlobals.VividAddIn.ApplicationInterface.EnableEvents = true;
            }

            // Raising SelectedItem makes bindings re-read the measure's new CalculationShowAs.
            this.OnPropertyChanged("SelectedItem");
        }

        /// <summary>
        /// Check if ShowAs is valid
        /// </summary>
        /// <param name="showAsString">string of the ShowAs</param>
        /// <returns>bool if can execute</returns>
        public bool SetShowAsCanExecute(object showAsString)
        {
            return true;
        }

        public PermissionedCommand<object> AddPeriodToDateCommand
        {
            get;
            set;
        }

        public void AddPeriodToDateExecute(object parameter)
        {
            var cubeItemWrapper = parameter as CubeItemCacheWrapper;

            // Anything other than a CubeItemCacheWrapper is ignored.
            if (cubeItemWrapper == null)
            {
                return;
            }

            // Acts on the whole multi-selection of measures, not on SelectedItem.
            CubeCacheViewModel.AddPeriodToDate(SelectedItems, cubeItemWrapper);
        }

        public bool AddPeriodToDateCanExecute(object level)
        {
            return true;
        }

        public PermissionedCommand<object> ParallelPeriodCommand
        {
            get;
            set;
        }

        public void ParallelPeriodExecute(object notUsed)
        {
            // ParallelPeriod also works on the multi-selection.
            PivotTableEditor.ViewModel.ParallelPeriod(SelectedItems); 
        }

        public bool ParallelPeriodCanExecute(object currentPeriodString)
        {
            return true;
        }

        public PermissionedCommand<object> RollingResultCommand
        {
            get;
            set;
        }

        public void RollingResultExecute(object notUsed)
        {
            // RollingResult works on the single SelectedItem; when it is not a measure, null is
            // passed on.
            PivotTableEditor.ViewModel.RollingResult(SelectedItem as MeasureCacheViewModel);
        }

        public bool RollingResultCanExecute(object currentPeriodString)
        {
            return true;
        }

        /// <summary>
        /// Goes through dimensions and returns all the DimensionItemCache items that are real dimensions
        /// </summary>
        /// <param name="dimensions">Dimensions to start looking through</param>
        /// <returns>List that contains the list of real descendents</returns>
        public IList<DimensionItemCache> GetAllRealDescendentsFromDimensions(IList<DimensionCache> dimensions)
        {
            // A null input gives null rather than an empty list.
            if (dimensions == null)
            {
                return null;
            }

            var realDimendionItems = new List<DimensionItemCache>();

            foreach (var item in dimensions)
            {
                // Each dimension contributes its descendants only; the dimension itself is never
                // added.
                realDimendionItems.AddRange(GetAllRealDescendents(item));
            }

            return realDimendionItems;
        }

        /// <summary>
        /// Goes through all children and returns all the DimensionItemCache items that are real dimensions
        /// </summary>
        /// <param name="dimension">Hierarchy to start looking through all children</param>
        /// <returns>List that contains the list of real descendents</returns>
        public IList<DimensionItemCache> GetAllRealDescendents(CubeItemCache dimension)
        {
            if (dimension == null)
            {
                return null;
            }

            var realDimendionItems = new List<DimensionItemCache>();

            // Walks depth-first in child order: a child is added when it is a DimensionItemCache,
            // and its own children are searched whether or not it matched. Example: Date with
            // child Calendar (a DimensionItemCache) whose child is Year gives Calendar, then Year.
            foreach (var item in dimension.Children)
            {
                var realItem = item as DimensionItemCache;

                if (realItem != null)
                {
                    realDimendionItems.Add(realItem);
                }

                realDimendionItems.AddRange(GetAllRealDescendents(item));
            }

            return realDimendionItems;
        }

        /// <summary>
        /// Wrapper method to call NonUsedItems against all the regions
        /// </summary>
        /// <param name="itemList">Original full list that needs to be checked</param>
        /// <returns>Single List with the nonUsedItems</returns>
        public IList<DimensionItemCache> GetNonUsedItems(IList<DimensionItemCache> itemList)
        {
            // A null input gives null, which the NonUsedTimeDimensions getter iterates.
            if (itemList == null)
            {
                return null;
            }

            // Items are matched by Name against the rows, columns and filters regions only; items
            // placed in slicers or values are still returned as unused.
            return itemList.Where(item => !PivotTableLayout.RowsRegion.IsInRegion(item.Name))
                    .Where(item => !PivotTableLayout.ColumnsRegion.IsInRegion(item.Name))
                    .Where(item => !PivotTableLayout.FiltersRegion.IsInRegion(item.Name))
                    .ToList();
        }

        /// <summary>
        /// String to enum
        /// </summary>
        /// <param name="calculation">calculation to convert</param>
        /// <returns>enum </returns>        
        public static PivotFieldCalculation GetPivotFieldCalculation(string calculation)
        {
            // Both capitalisations of most labels are accepted; any unlisted label gives
            // NoCalculation. Example: "% of Row Total" and "% Of Row Total" both give
            // PercentOfAllRow.
            switch (calculation)
            {
                case "% Of Grand Total":
                case "% of Grand Total":
                    return PivotFieldCalculation.PercentOfTotal;
                case "No Calculation":
                    return PivotFieldCalculation.NoAdditionalCalculation;
                case "% Of Column Total":
                case "% of Column Total":
                    return PivotFieldCalculation.PercentOfColumn;
                case "% Of Row Total":
                case "% of Row Total":
                    return PivotFieldCalculation.PercentOfRow;
                case "% Of":
                    return PivotFieldCalculation.PercentOf;
                case "% Of Parent Row Total":
                case "% of Parent Row Total":
                    return PivotFieldCalculation.PercentOfParentRow;
                case "% Of Parent Column Total":
                case "% of Parent Column Total":
                    return PivotFieldCalculation.PercentOfParentColumn;
                case "% Of Parent Total":
                case "% of Parent Total":
                    return PivotFieldCalculation.PercentOfParent;
                case "Difference From":
                    return PivotFieldCalculation.DifferenceFrom;
                case "% Difference From":
                    return PivotFieldCalculation.PercentDifferenceFrom;
                case "Running Total In":
                    return PivotFieldCalculation.RunningTotal;
                case "% Running Total In":
                    return PivotFieldCalculation.PercentOfRunningTotal;
                case "Rank Smallest to Largest":
                    return PivotFieldCalculation.RankAscending;
                case "Rank Largest to Smallest":
                    return PivotFieldCalculation.RankDescending;
                case "Index":
                    return PivotFieldCalculation.Index;
                default:
                    return PivotFieldCalculation.NoAdditionalCalculation;
            }
        }

        public PermissionedCommand<object> HideOverlayCommand
        {
            get;
            set;
        }

        public void HideOverlayExecute(object notUsed)
        {
            // The editor's ViewModel is checked even though only OverlayVisibility on the editor
            // is set.
            if (this.PivotTableEditor != null && this.PivotTableEditor.ViewModel != null)
            {
                this.PivotTableEditor.OverlayVisibility = false;
            }
        }

        public bool HideOverlayCanExecute(object notUsed)
        {
            return true;
        }

        #region INotfyPropertyChanged
        /// <summary>
        /// Raised when a property on this object has been changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// On Property Changed
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion  // INotfyPropertyChanged

        #region IContextSensitiveHelpProvider Members

        public string DocumentationPath
        {
            // Help page opened for this panel through IContextSensitiveHelpProvider.
            get { return @"UsingVividsEnhancedPivotTableFeatures.html"; }
        }

        #endregion
    }
}
