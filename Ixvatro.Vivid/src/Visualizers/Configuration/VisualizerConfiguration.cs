/*
 * Keeps a map view's configuration in step with an Excel pivot table and turns cube data into map
 * points. It copies the pivot table's measures and row and column fields into lists the user can
 * choose from. It also keeps a private layout that holds only the chosen geography field, the
 * measures bound by visual property mappings, and the pivot table's filters. Whenever the source
 * layout, the pushpin type or any mapping changes, OnFilteredPivotTableLayoutChanged rebuilds that
 * private layout and generates an MDX query from it. It runs the query over the pivot table's
 * ADOMD connection only when the query text changed, caches each row's values and each measure's
 * minimum and maximum, and then maps them into GeographicDataPoints. Mapping classes are found by
 * reflection, one is created for each pushpin property, and the mappings of each pushpin type are
 * remembered across switches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Microsoft.AnalysisServices.AdomdClient;
using Ixvatro.Vivid.Dialogs;
using Ixvatro.DataVisualizers.GeographicDataVisualizer;
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.PresentationEngine;
using Ixvatro.ReportInterface;
using Ixvatro.Vivid.Utility;
using Ixvatro.Vivid.ViewModel;

namespace Ixvatro.Vivid.Visualizers.Configuration
{
    /// <summary>
    /// Raises PropertyChanged for GeographyDimension, DataPushpinType and
    /// GeographicDataPointsChanging, so bound views react to these changes; Dispose releases the
    /// background worker.
    /// </summary>
    public class VisualizerConfiguration : INotifyPropertyChanged, IDisposable
    {
        #region Fields

        /// <summary>
        /// Configured so that DoWork runs CubeDataReadCellSet with the query string as its
        /// argument, and completion hands the resulting CellSet to ProcessCellSet; it supports
        /// neither cancellation nor progress reports.
        /// </summary>
        private BackgroundWorker _mdxDataBackgroundSync;
        /// <summary>
        /// Outer key is the caption of a row member, which is one pin; inner key is the member name
        /// from the column axis (a measure); the value is the raw cell value. ProcessCellSet
        /// replaces it wholesale.
        /// </summary>
        private Dictionary<string, Dictionary<string, object>> _cachedCubeData;
        /// <summary>
        /// Holds the smallest and largest comparable value seen for each column name across all
        /// rows of the last cell set. These are passed to Map so a value can be placed within the
        /// observed range; null cells never enter them.
        /// </summary>
        private Dictionary<string, IComparable> _cachedMeasureMinimums;
        private Dictionary<string, IComparable> _cachedMeasureMaximums;
        /// <summary>
        /// Holds the last query text that was executed; a refresh whose generated query equals it
        /// reuses the cached data instead of querying the cube again.
        /// </summary>
        private string _cachedMdxQuery;
        private ContextManager _contextManager;

        private static Dictionary<string, Type> _targetTypeNameToVisualPropertyMappingType;
        /// <summary>
        /// Built once on first access: it maps the full name of a target type to the concrete
        /// VisualPropertyMapping subclass that handles it, and OnDataPushpinTypeChanged looks up
        /// each pushpin property's TypeName here.
        /// </summary>
        private static Dictionary<string, Type> TargetTypeNameToVisualPropertyMappingType
        {
            get
            {
                if (_targetTypeNameToVisualPropertyMappingType == null)
                {
                    _targetTypeNameToVisualPropertyMappingType = new Dictionary<string, Type>();

                    // Scans every type in the executing assembly; only non-abstract types derived
                    // from VisualPropertyMapping are considered, and the base class itself is
                    // excluded.
                    foreach (Type type in Assembly.GetExecutingAssembly().GetTypes())
                        if (typeof(VisualPropertyMapping).IsAssignableFrom(type) && !typeof(VisualPropertyMapping).Equals(type) && !type.IsAbstract)
                        {
                            // One class may carry several attributes and then serves several
                            // target types; if two classes claim the same target type, the one
                            // enumerated later wins because the indexer overwrites.
                            VisualPropertyMappingTypeAttribute[] visualPropertyMappingTypeAttributes = (VisualPropertyMappingTypeAttribute[])type.GetCustomAttributes(typeof(VisualPropertyMappingTypeAttribute), false);

                            foreach (VisualPropertyMappingTypeAttribute visualPropertyMappingTypeAttribute in visualPropertyMappingTypeAttributes)
                                _targetTypeNameToVisualPropertyMappingType[visualPropertyMappingTypeAttribute.TargetType.FullName] = type;
                        }
                }

                return _targetTypeNameToVisualPropertyMappingType;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised after the mappings for a new pushpin type have been rebuilt and before the data
        /// refresh runs.
        /// </summary>
        public event EventHandler DataPushpinTypeChanged;
        protected void OnDataPushpinTypeChanged()
        {
            if (DataPushpinTypeChanged != null)
                DataPushpinTypeChanged(this, new EventArgs());
        }

        #endregion

        #region Properties

        /// <summary>
        /// Rebuilt from the cached cube data on every successful refresh, and cleared whenever the
        /// mappings are not satisfied.
        /// </summary>
        public ObservableCollection<GeographicDataPoint> GeographicDataPoints { get; private set; }
        public ObservableCollection<DimensionItemCacheViewModel> AvailableGeographyDimensions { get; private set; }
        public ObservableCollection<MeasureCache> AvailableMeasures { get; private set; }
        public ObservableCollection<DataPushpinType> AvailableDataPushpinTypes { get; private set; }

        /// <summary>
        /// Holds the mappings of the current pushpin type only; each one is subscribed to
        /// AnyMappingParameterChanged while it is listed here.
        /// </summary>
        public ObservableCollection<VisualPropertyMapping> VisualPropertyMappings { get; private set; }
        public String PivotTableName { get; private set; }
        /// <summary>
        /// PivotTableLayout is the source pivot table's live layout, which is observed for changes;
        /// LocalPivotTableLayoutBase is a private layout on the same pivot table manager and is the
        /// one the query is generated from.
        /// </summary>
        public PivotTableLayout PivotTableLayout { get; private set; }
        public PivotTableLayoutBase LocalPivotTableLayoutBase { get; private set; }

        public Rect ExcelControlPosition { get; set; }
        public String ExcelWorksheetName { get; set; }

        public MapViewport MapViewport { get; set; }

        #region GeographyDimension Property

        private DimensionItemCacheViewModel _geographyDimension;
        public DimensionItemCacheViewModel GeographyDimension
        {
            get { return _geographyDimension; }
            set
            {
                // The equality check means that assigning the current dimension again neither
                // touches the local layout nor triggers a refresh.
                if (_geographyDimension != value)
                {
                    DimensionItemCacheViewModel geographyDimensionOld = _geographyDimension;
                    _geographyDimension = value;
                    OnGeographyDimensionChanged(geographyDimensionOld, _geographyDimension);
                    OnPropertyChanged("GeographyDimension");
                }
            }
        }

        /// <summary>
        /// While this is true, assignments to DataPushpinType are ignored entirely rather than
        /// deferred.
        /// </summary>
        public bool InVisualizerRebinding { get; set; }
        /// <summary>
        /// Swaps the geography field in the local layout's rows region and then refreshes, because
        /// the query runs only when that region holds exactly one item. The old entry is located
        /// through its underlying DimensionItemCache.
        /// </summary>
        private void OnGeographyDimensionChanged(DimensionItemCacheViewModel oldGeographyDimension, DimensionItemCacheViewModel newGeographyDimension)
        {
            if (oldGeographyDimension != null)
                Helper.FindAndRemove(LocalPivotTableLayoutBase.RowsRegion.Items, oldGeographyDimension.DimensionItemCache);

            if (newGeographyDimension != null)
                LocalPivotTableLayoutBase.RowsRegion.Items.Add(newGeographyDimension);

            if (oldGeographyDimension != null || newGeographyDimension != null)
                OnFilteredPivotTableLayoutChanged();
        }

        #endregion

        #region DataPushpinType Property

        private DataPushpinType _dataPushpinType;
        public DataPushpinType DataPushpinType
        {
            get { return _dataPushpinType; }
            set
            {
                if (_dataPushpinType != value && !InVisualizerRebinding)
                {
                    DataPushpinType dataPushpinTypeOld = _dataPushpinType;
                    _dataPushpinType = value;
                    OnDataPushpinTypeChanged(dataPushpinTypeOld, _dataPushpinType);
                    OnPropertyChanged("DataPushpinType");
                }
            }
        }

        private Dictionary<DataPushpinType, List<VisualPropertyMapping>> _cachedVisualPropertyMappings;
        /// <summary>
        /// Saves the current mappings under the old type and detaches their handlers, then either
        /// restores the saved mappings of the new type or creates fresh ones. Finally it raises
        /// DataPushpinTypeChanged and refreshes the data.
        /// </summary>
        private void OnDataPushpinTypeChanged(DataPushpinType oldDataPushpinType, DataPushpinType newDataPushpinType)
        {
            // A ToList snapshot is needed because VisualPropertyMappings is cleared just below;
            // keeping the collection itself would leave an empty list in the cache.
            if (oldDataPushpinType != null)
                _cachedVisualPropertyMappings[oldDataPushpinType] = VisualPropertyMappings.ToList();

            // Detaching the handlers stops the mappings of an inactive pushpin type from
            // triggering refreshes while they sit in the cache.
            foreach (VisualPropertyMapping visualPropertyMapping in VisualPropertyMappings)
                visualPropertyMapping.AnyMappingParameterChanged -= propertyMapping_AnyMappingParameterChanged;

            VisualPropertyMappings.Clear();

            if (newDataPushpinType != null)
            {
                // Restoring the cached instances keeps the user's earlier settings for this type,
                // such as bound measures and constants.
                if (_cachedVisualPropertyMappings.ContainsKey(newDataPushpinType))
                {
                    foreach (VisualPropertyMapping visualPropertyMapping in _cachedVisualPropertyMappings[newDataPushpinType])
                    {
                        VisualPropertyMappings.Add(visualPropertyMapping);
                        visualPropertyMapping.AnyMappingParameterChanged += propertyMapping_AnyMappingParameterChanged;
                    }
                }
                else
                {
                    foreach (DataPushpinProperty dataPushpinProperty in newDataPushpinType.DataPushpinProperties)
                    {
                        // The dictionary indexer throws KeyNotFoundException when no mapping class
                        // is registered for the property's type name.
                        Type visualPropertyMappingType = TargetTypeNameToVisualPropertyMappingType[dataPushpinProperty.TypeName];
                        // GetConstructor with a type array finds only public instance
                        // constructors; a property whose mapping class lacks a public constructor
                        // taking VisualizerConfiguration gets no mapping and produces no error.
                        ConstructorInfo visualPropertyMappingTypeConstructorInfo = visualPropertyMappingType.GetConstructor(new Type[] { typeof(VisualizerConfiguration) });

                        if (visualPropertyMappingTypeConstructorInfo != null)
                        {
                            VisualPropertyMapping visualPropertyMapping = (VisualPropertyMapping)visualPropertyMappingTypeConstructorInfo.Invoke(new object[] { this });
                            visualPropertyMapping.Name = dataPushpinProperty.Name;
                            visualPropertyMapping.TargetTypeName = dataPushpinProperty.TypeName;
                            VisualPropertyMappings.Add(visualPropertyMapping);
                            visualPropertyMapping.AnyMappingParameterChanged += propertyMapping_AnyMappingParameterChanged;
                        }
                    }
                }
            }

            OnDataPushpinTypeChanged();
            OnFilteredPivotTableLayoutChanged();
        }

        #endregion

        #region GeographicDataPointsChanging Property

        private bool _geographicDataPointsChanging;
        /// <summary>
        /// Set to true when a refresh starts and reset to false after the map points have been
        /// rebuilt.
        /// </summary>
        public bool GeographicDataPointsChanging
        {
            get { return _geographicDataPointsChanging; }
            set
            {
                if (_geographicDataPointsChanging != value)
                {
                    _geographicDataPointsChanging = value;
                    OnPropertyChanged("GeographicDataPointsChanging");
                }
            }
        }

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Creates every collection, cache and the worker before any layout is attached, because
        /// the handlers and population calls in PostInitialize write into them.
        /// </summary>
        private void PreInitialize(ContextManager contextManager)
        {
            AvailableMeasures = new ObservableCollection<MeasureCache>();
            AvailableGeographyDimensions = new ObservableCollection<DimensionItemCacheViewModel>();
            GeographicDataPoints = new ObservableCollection<GeographicDataPoint>();
            AvailableDataPushpinTypes = new ObservableCollection<DataPushpinType>();
            VisualPropertyMappings = new ObservableCollection<VisualPropertyMapping>();
            _cachedVisualPropertyMappings = new Dictionary<DataPushpinType, List<VisualPropertyMapping>>();

            _contextManager = contextManager;

            _cachedCubeData = new Dictionary<string, Dictionary<string, object>>();
            _cachedMeasureMinimums = new Dictionary<string, IComparable>();
            _cachedMeasureMaximums = new Dictionary<string, IComparable>();

            _mdxDataBackgroundSync = new BackgroundWorker { WorkerSupportsCancellation = false, WorkerReportsProgress = false };
            _mdxDataBackgroundSync.DoWork += MdxDataBackgroundSync_DoWork;
            _mdxDataBackgroundSync.RunWorkerCompleted += MdxDataBackgroundSync_RunWorkerCompleted;
        }

        /// <summary>
        /// Requires PivotTableLayout to be set. The local layout must exist first, because
        /// OnAddMeasure and OnAddFilter add items to it.
        /// </summary>
        private void PostInitialize()
        {
            LoadLocalPivotTableLayoutBase();

            PivotTableLayout.FiltersRegion.Items.CollectionChanged += Filters_CollectionChanged;
            PivotTableLayout.MeasuresRegion.Items.CollectionChanged += Measures_CollectionChanged;
            PivotTableLayout.RowsRegion.Items.CollectionChanged += Slicers_CollectionChanged;
            PivotTableLayout.ColumnsRegion.Items.CollectionChanged += Slicers_CollectionChanged;
            // Subscribes after the local layout exists, so these handlers never run against a null
            // LocalPivotTableLayoutBase.
            PivotTableLayout.UpdatedFromSource += PivotTableLayout_UpdatedFromSource;

            PopulateAvailableGeographicDimensions();
            PopulateAvailableMeasures();
        }

        private void PivotTableLayout_UpdatedFromSource(object sender, EventArgs e)
        {
            OnFilteredPivotTableLayoutChanged();
        }

        /// <summary>
        /// When there is no current context or pivot table, only the empty collections exist:
        /// PivotTableName, PivotTableLayout and LocalPivotTableLayoutBase stay null, and no layout
        /// events are hooked.
        /// </summary>
        public VisualizerConfiguration(ContextManager contextManager)
        {
            PreInitialize(contextManager);

            if (contextManager.CurrentContext != null && contextManager.CurrentContext.CurrentPivotTable != null)
            {
                this.PivotTableName = contextManager.CurrentContext.CurrentPivotTable.PivotTableName;
                this.PivotTableLayout = contextManager.CurrentContext.CurrentPivotTable.CurrentLayout;

                PostInitialize();
            }
        }

        /// <summary>
        /// Opens the pivot table named in the given workbook; Sync runs before PostInitialize, so
        /// the layout reflects the Excel pivot table before the choice lists are filled from it.
        /// </summary>
        public VisualizerConfiguration(ContextManager contextManager, Workbook workbook, String pivotTableName)
        {
            PreInitialize(contextManager);

            var pivotTableManager = contextManager.GetPivotTableManager(workbook, pivotTableName);
            this.PivotTableName = pivotTableName;
            this.PivotTableLayout = pivotTableManager.CurrentLayout;

            PivotTableLayout.Sync(pivotTableManager.PivotTableExcel, PivotTableUpdatee.CubeCacheList);

            PostInitialize();
        }

        #endregion

        #region LocalPivotTableLayoutBase Initializer

        /// <summary>
        /// Creates an empty layout on the source's pivot table manager, so queries use that
        /// manager's connection. During construction DataPushpinType is still null, so this refresh
        /// only clears GeographicDataPoints.
        /// </summary>
        protected void LoadLocalPivotTableLayoutBase()
        {
            LocalPivotTableLayoutBase = new PivotTableLayoutBase(PivotTableLayout.PivotTableManager);
            OnFilteredPivotTableLayoutChanged();
        }

        #endregion

        #region CubeLayout Manipulators

        /// <summary>
        /// Removals are handled before additions, so a Replace event acts as remove followed by
        /// add; items are cast to MeasureCacheViewModel and would throw on any other type.
        /// </summary>
        private void Measures_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (MeasureCacheViewModel measureCache in e.OldItems)
                    OnRemoveMeasure(measureCache);

            if (e.NewItems != null)
                foreach (MeasureCacheViewModel measureCache in e.NewItems)
                    OnAddMeasure(measureCache);
        }

        protected void OnAddMeasure(MeasureCacheViewModel measureCache)
        {
            // AvailableMeasures stores the underlying MeasureCache, while the local layout stores
            // the view model; both Contains checks prevent duplicates when the population call and
            // a collection event report the same measure.
            if (!AvailableMeasures.Contains(measureCache.MeasureCache))
                AvailableMeasures.Add(measureCache.MeasureCache);

            if (!LocalPivotTableLayoutBase.MeasuresRegion.Items.Contains(measureCache))
                LocalPivotTableLayoutBase.MeasuresRegion.Items.Add(measureCache);
        }

        protected void OnRemoveMeasure(MeasureCacheViewModel measureCache)
        {
            // Any mapping bound to the removed measure is unbound first, compared by reference, so
            // no mapping keeps a measure that is no longer offered.
            foreach (VisualPropertyMapping visualPropertyMapping in VisualPropertyMappings)
                if (visualPropertyMapping.MeasureCache == measureCache.MeasureCache)
                    visualPropertyMapping.MeasureCache = null;

            AvailableMeasures.Remove(measureCache.MeasureCache);
            LocalPivotTableLayoutBase.MeasuresRegion.Items.Remove(measureCache);
        }

        /// <summary>
        /// Both the row and column regions of the source layout feed the geography choices through
        /// this handler.
        /// </summary>
        private void Slicers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (DimensionItemCacheViewModel dimensionItemCache in e.OldItems)
                    OnRemoveSlicer(dimensionItemCache);

            if (e.NewItems != null)
                foreach (DimensionItemCacheViewModel dimensionItemCache in e.NewItems)
                    OnAddSlicer(dimensionItemCache);
        }

        protected void OnAddSlicer(DimensionItemCacheViewModel dimensionItemCache)
        {
            // SigmaCacheViewModel items are never offered as geography;
            // OnFilteredPivotTableLayoutChanged instead copies them into the local columns when
            // more than one measure is queried.
            if (!AvailableGeographyDimensions.Contains(dimensionItemCache) && !(dimensionItemCache is SigmaCacheViewModel))
                AvailableGeographyDimensions.Add(dimensionItemCache);
        }

        protected void OnRemoveSlicer(DimensionItemCacheViewModel dimensionItemCache)
        {
            AvailableGeographyDimensions.Remove(dimensionItemCache);

            // Clearing the selection through the setter also removes the field from the local rows
            // and refreshes, which then clears the map points.
            if (dimensionItemCache == GeographyDimension)
                GeographyDimension = null;
        }

        private void Filters_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // A Reset event carries no OldItems, so without this explicit clear the local filters
            // would remain.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
                LocalPivotTableLayoutBase.FiltersRegion.Items.Clear();
            if (e.OldItems != null)
                foreach (DimensionItemCacheViewModel dimensionItemCache in e.OldItems)
                    OnRemoveFilter(dimensionItemCache);
            if (e.NewItems != null)
                foreach (DimensionItemCacheViewModel dimensionItemCache in e.NewItems)
                    OnAddFilter(dimensionItemCache);
        }

        /// <summary>
        /// Mirrors the filter into the local layout so the generated query is filtered like the
        /// pivot table, and subscribes handlers that OnRemoveFilter detaches again.
        /// </summary>
        protected void OnAddFilter(DimensionItemCacheViewModel dimensionItemCache)
        {
            LocalPivotTableLayoutBase.FiltersRegion.Items.Add(dimensionItemCache);
            dimensionItemCache.VisibleItems.CollectionChanged += VisibleItems_CollectionChanged;
            dimensionItemCache.PropertyChanged += dimensionItemCache_PropertyChanged;
        }

        protected void OnRemoveFilter(DimensionItemCacheViewModel dimensionItemCache)
        {
            LocalPivotTableLayoutBase.FiltersRegion.Items.Remove(dimensionItemCache);
            dimensionItemCache.VisibleItems.CollectionChanged -= VisibleItems_CollectionChanged;
            dimensionItemCache.PropertyChanged -= dimensionItemCache_PropertyChanged;
        }

        private void VisibleItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
        }

        private void dimensionItemCache_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        #endregion

        #region Property Overrides

        /// <summary>
        /// True only when every mapping reports IsSatisfied and both a pushpin type and a geography
        /// field are chosen; an empty mapping list counts as satisfied.
        /// </summary>
        private bool AreMappingsSatisfied
        {
            get
            {
                foreach (VisualPropertyMapping visualPropertyMapping in VisualPropertyMappings)
                    if (!visualPropertyMapping.IsSatisfied)
                        return false;

                return (DataPushpinType != null && GeographyDimension != null);
            }
        }

        #endregion

        #region MdxDataBackgroundSync

        private void MdxDataBackgroundSync_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = CubeDataReadCellSet(e.Argument as String);
        }

        /// <summary>
        /// Opens the shared connection if it is closed or broken and does not close it afterwards.
        /// If the connection is in any other non-open state, for example busy, it returns null. Any
        /// exception also yields null, so a failure looks the same as having no data.
        /// </summary>
        private CellSet CubeDataReadCellSet(String mdxQuery)
        {
            try
            {
                using (AdomdCommand command = new AdomdCommand(mdxQuery))
                {
                    AdomdConnection readConnection = LocalPivotTableLayoutBase.PivotTableManager.PivotTableAdomdConnection;

                    if (readConnection.State == ConnectionState.Broken || readConnection.State == ConnectionState.Closed)
                        readConnection.Open();
                    else if (readConnection.State != ConnectionState.Open)
                        return null;

                    command.Connection = readConnection;
                    return command.ExecuteCellSet();
                }
            }
            catch (Exception) { }

            return null;
        }

        /// <summary>
        /// A null cell set returns early and leaves the previous caches intact. Otherwise axis 0
        /// supplies the column names and axis 1 the row captions, and all three caches are rebuilt
        /// from scratch.
        /// </summary>
        private void ProcessCellSet(CellSet cellSet)
        {
            if (cellSet == null)
                return;

            Dictionary<int, string> columnCellSetKeyToName = new Dictionary<int, string>();
            Dictionary<int, string> rowCellSetKeyToName = new Dictionary<int, string>();
            foreach (Position position in cellSet.Axes[0].Positions)
                columnCellSetKeyToName.Add(position.Ordinal, position.Members[0].Name);
            // Rows whose member is drilled down are skipped, so only members without expanded
            // children become pins.
            foreach (Position position in cellSet.Axes[1].Positions)
                if (!position.Members[0].DrilledDown)
                    rowCellSetKeyToName.Add(position.Ordinal, position.Members[0].Caption);

            // Fresh dictionaries rather than clearing the old ones ensure that minimums and
            // maximums from an earlier query never leak into this one.
            _cachedCubeData = new Dictionary<string, Dictionary<string, object>>();
            _cachedMeasureMinimums = new Dictionary<string, IComparable>();
            _cachedMeasureMaximums = new Dictionary<string, IComparable>();

            foreach (KeyValuePair<int, string> rowKeyName in rowCellSetKeyToName)
            {
                string pushpinName = rowKeyName.Value;
                int rowCellSetKey = rowKeyName.Key;
                Dictionary<string, object> propertyCodeNameToValues = new Dictionary<string, object>();

                foreach (KeyValuePair<int, string> columnKeyName in columnCellSetKeyToName)
                {
                    string propertyCodeName = columnKeyName.Value;
                    int columnCellSetKey = columnKeyName.Key;
                    // The CellSet indexer takes the axis 0 ordinal first and the axis 1 ordinal
                    // second.
                    object propertyValue = cellSet[columnCellSetKey, rowCellSetKey].Value;

                    propertyCodeNameToValues[propertyCodeName] = propertyValue;

                    // For example, a column with the values 5, null, 20 and 12 across four rows
                    // ends with a minimum of 5 and a maximum of 20; the first comparable value
                    // seeds both.
                    IComparable comparable = propertyValue as IComparable;
                    if (comparable != null)
                        if (!_cachedMeasureMinimums.ContainsKey(propertyCodeName))
                        {
                            _cachedMeasureMinimums.Add(propertyCodeName, comparable);
                            _cachedMeasureMaximums.Add(propertyCodeName, comparable);
                        }
                        else
                        {
                            if (comparable.CompareTo(_cachedMeasureMinimums[propertyCodeName]) < 0)
                                _cachedMeasureMinimums[propertyCodeName] = comparable;

                            if (comparable.CompareTo(_cachedMeasureMaximums[propertyCodeName]) > 0)
                                _cachedMeasureMaximums[propertyCodeName] = comparable;
                        }
                }

                // Two rows with the same caption share one key, and the row enumerated later
                // overwrites the earlier one.
                _cachedCubeData[pushpinName] = propertyCodeNameToValues;
            }
        }

        private void MdxDataBackgroundSync_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.ProcessCellSet(e.Result as CellSet);
        }

        #endregion

        #region HighLevel Data Netinteraction and Aggregation

        /// <summary>
        /// For each cached pin, each raw value is matched to the mappings whose bound measure's
        /// NameInCube equals the column name; Map receives the value with that column's minimum and
        /// maximum. For example, Map(12, 5, 20) is stored under the mapping's Name. Constant
        /// mappings write their Constant for every pin.
        /// </summary>
        protected void LoadCubeDataIntoGeographicDataPoints()
        {
            GeographicDataPoints.Clear();

            foreach (KeyValuePair<string, Dictionary<string, object>> pushpinNameCubeData in _cachedCubeData)
            {
                String pushpinName = pushpinNameCubeData.Key;
                Dictionary<string, object> propertyCodeNameToCubeDataPropertyValues = pushpinNameCubeData.Value;
                Dictionary<string, object> propertyCodeNameToMappedPropertyValues = new Dictionary<string, object>();

                foreach (KeyValuePair<string, object> propertyCodeNameToCubeDataPropertyValue in propertyCodeNameToCubeDataPropertyValues)
                {
                    string propertyCodeName = propertyCodeNameToCubeDataPropertyValue.Key;
                    object cubeDataPropertyValue = propertyCodeNameToCubeDataPropertyValue.Value;

                    foreach (VisualPropertyMapping visualPropertyMapping in VisualPropertyMappings)
                        if (visualPropertyMapping.CheckAccess())
                        {
                            if (visualPropertyMapping.BoundMeasureCache != null && visualPropertyMapping.BoundMeasureCache.NameInCube == propertyCodeName)
                            {
                                if (!_cachedMeasureMinimums.ContainsKey(propertyCodeName))
                                    continue;
                                object mappedPropertyValue = visualPropertyMapping.Map(cubeDataPropertyValue, _cachedMeasureMinimums[propertyCodeName], _cachedMeasureMaximums[propertyCodeName]);
                                propertyCodeNameToMappedPropertyValues.Add(visualPropertyMapping.Name, mappedPropertyValue);
                            }
                            else if (visualPropertyMapping.VisualPropertyMappingType == VisualPropertyMappingType.Constant)
                                propertyCodeNameToMappedPropertyValues[visualPropertyMapping.Name] = visualPropertyMapping.Constant;
                        }
                }

                GeographicDataPoints.Add(new GeographicDataPoint(pushpinName, _contextManager, propertyCodeNameToMappedPropertyValues));
            }
        }

        #endregion

        #region High-Level Mapping Stuff

        /// <summary>
        /// Central refresh, reached from every layout, mapping and pushpin change. It rebuilds the
        /// local measures and columns, keeping the rows (the geography field) and the mirrored
        /// filters, and runs the query synchronously on the calling thread. The query runs only
        /// when at least one measure is present and there is exactly one row field.
        /// </summary>
        protected void OnFilteredPivotTableLayoutChanged()
        {
            if (AreMappingsSatisfied)
            {
                GeographicDataPointsChanging = true;

                LocalPivotTableLayoutBase.MeasuresRegion.Clear();
                LocalPivotTableLayoutBase.ColumnsRegion.Clear();

                foreach (VisualPropertyMapping visualPropertyMapping in VisualPropertyMappings)
                    if (visualPropertyMapping.BoundMeasureCache != null && Helper.Find(LocalPivotTableLayoutBase.MeasuresRegion.Items, visualPropertyMapping.BoundMeasureCache) == null)
                        LocalPivotTableLayoutBase.MeasuresRegion.Items.Add(new MeasureCacheViewModel(visualPropertyMapping.BoundMeasureCache, null, null));

                // When no mapping binds a measure, the source's first measure is used, so the
                // query still returns rows for the pins.
                if (LocalPivotTableLayoutBase.MeasuresRegion.Items.Count == 0 && this.PivotTableLayout.MeasuresRegion.Items.Count > 0)
                    LocalPivotTableLayoutBase.MeasuresRegion.Items.Add(this.PivotTableLayout.MeasuresRegion.Items[0]);

                if (LocalPivotTableLayoutBase.MeasuresRegion.Items.Count > 1)
                {
                    foreach (DimensionItemCacheViewModel dimensionItemCache in this.PivotTableLayout.ColumnsRegion.Items)
                        if (dimensionItemCache is SigmaCacheViewModel)
                            LocalPivotTableLayoutBase.ColumnsRegion.Items.Add(dimensionItemCache);

                    foreach (DimensionItemCacheViewModel dimensionItemCache in this.PivotTableLayout.RowsRegion.Items)
                        if (dimensionItemCache is SigmaCacheViewModel)
                            LocalPivotTableLayoutBase.ColumnsRegion.Items.Add(dimensionItemCache);
                }

                if (LocalPivotTableLayoutBase.MeasuresRegion.Items.Count > 0 && LocalPivotTableLayoutBase.RowsRegion.Items.Count == 1)
                {
                    String mdxQuery = LocalPivotTableLayoutBase.GenerateMdxQueryFromLayout();

                    // The query runs only when the generated text differs from the last one;
                    // otherwise the cached cell data is reused.
                    if (mdxQuery != _cachedMdxQuery)
                    {
                        CellSet cellSet = CubeDataReadCellSet(mdxQuery);
                        this.ProcessCellSet(cellSet);
                        if (cellSet != null)
                            _cachedMdxQuery = mdxQuery;
                        else
                        {
                            _cachedCubeData.Clear();
                            _cachedMdxQuery = null;
                        }
                    }

                    // Mapping runs even when the query was cached, so changes to range or constant
                    // parameters take effect without a round trip to the cube.
                    LoadCubeDataIntoGeographicDataPoints();
                }

                GeographicDataPointsChanging = false;
            }
            else
                GeographicDataPoints.Clear();
        }

        /// <summary>
        /// Builds a configuration from the current pivot table, wraps it in the map overlay's host
        /// control, and places that control on the active sheet of the active workbook.
        /// </summary>
        public static void AddNewGeoVis(ContextManager contextManager)
        {
            VisualizerConfiguration visualizerConfiguration = new VisualizerConfiguration(contextManager);

            WpfHostControl hostControl = new WpfHostControl(new GeographicDataVisualizerOverlay(visualizerConfiguration), true, contextManager);
            hostControl.AddToExcelContainer(VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook.ActiveSheet, 100, 100, 500, 400);
        }

        /// <summary>
        /// Public entry point to the same refresh; it still skips the cube query when the generated
        /// query is unchanged.
        /// </summary>
        public void ForceUpdate()
        {
            OnFilteredPivotTableLayoutChanged();
        }

        private void PopulateAvailableMeasures()
        {
            foreach (MeasureCacheViewModel measureCache in PivotTableLayout.MeasuresRegion.Items)
                OnAddMeasure(measureCache);
        }

        /// <summary>
        /// Filters are hooked here as well, because the source's filters exist before any
        /// CollectionChanged event would report them.
        /// </summary>
        private void PopulateAvailableGeographicDimensions()
        {
            foreach (DimensionItemCacheViewModel dimensionItemCache in PivotTableLayout.ColumnsRegion.Items)
                OnAddSlicer(dimensionItemCache);

            foreach (DimensionItemCacheViewModel dimensionItemCache in PivotTableLayout.RowsRegion.Items)
                OnAddSlicer(dimensionItemCache);

            foreach (DimensionItemCacheViewModel dimensionItemCache in PivotTableLayout.FiltersRegion.Items)
                OnAddFilter(dimensionItemCache);
        }

        /// <summary>
        /// Any change to a mapping parameter, such as a newly bound measure, refreshes the data and
        /// can add that measure to the query.
        /// </summary>
        void propertyMapping_AnyMappingParameterChanged(object sender, EventArgs e)
        {
            OnFilteredPivotTableLayoutChanged();
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// The managed background worker is released and the source layout's handlers are
        /// detached, only on an explicit Dispose; the finalizer path does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            if (_mdxDataBackgroundSync != null)
                _mdxDataBackgroundSync.Dispose();

            if (PivotTableLayout != null)
            {
                PivotTableLayout.FiltersRegion.Items.CollectionChanged -= Filters_CollectionChanged;
                PivotTableLayout.MeasuresRegion.Items.CollectionChanged -= Measures_CollectionChanged;
                PivotTableLayout.RowsRegion.Items.CollectionChanged -= Slicers_CollectionChanged;
                PivotTableLayout.ColumnsRegion.Items.CollectionChanged -= Slicers_CollectionChanged;
                PivotTableLayout.UpdatedFromSource -= PivotTableLayout_UpdatedFromSource;

                foreach (DimensionItemCacheViewModel dimensionItemCache in PivotTableLayout.FiltersRegion.Items)
                {
                    dimensionItemCache.VisibleItems.CollectionChanged -= VisibleItems_CollectionChanged;
                    dimensionItemCache.PropertyChanged -= dimensionItemCache_PropertyChanged;
                }
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
