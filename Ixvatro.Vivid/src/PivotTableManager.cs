/*
 * Keeps one pivot table in step with the cube behind it: its connection, cube definition, cached
 * metadata, layout and calculated members. The cached metadata is read from the workbook when it
 * was saved there. Otherwise it is built from the server under a write lock. When a load finishes,
 * a value is written to a hidden sheet, and the shared sheet-change handler reacts to it by
 * syncing the layout. The other methods read and change the live pivot table through the report
 * interface: filters, fields, calculated members, cell labels and query text. Most of them swallow
 * interface failures and return null or false instead.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.AnalysisServices.AdomdClient;
using Microsoft.Office.Tools.Excel;
using Ixvatro.Vivid.Model;
using Microsoft.AnalysisServices;
using Ixvatro.Vivid.Utility;
using System.Windows.Forms;
using Ixvatro.Vivid.ViewModel;
using System.ComponentModel;
using System.Threading;
using System.IO;
using System.Globalization;
using Ixvatro.Vivid.Properties;
using System.Globalization;
using Ixvatro.Excel.ExcelDataStore;
using Ixvatro.Vivid.PresentationEngine;
using Ixvatro.Vivid.InMemory;
using System.Text.RegularExpressions;
using Ixvatro.Flow.FlowFramework.Engine;
namespace Ixvatro.Vivid
{
    using Excel = Ixvatro.ReportInterface;

    /// <summary>
    /// Each instance wraps a single pivot table and owns its connection and cube cache, which
    /// Dispose releases. The static constructor wires one sheet-change handler, shared by every
    /// instance, that finds the right manager by workbook and by a "Sheet!Table" key.
    /// </summary>
    public class PivotTableManager : INotifyPropertyChanged, IDisposable
    {
        #region    Member Variables

        /// <summary>
        /// Captured from the pivot table when the manager is built.
        /// CompleteSynchronizationOfLoadedPivotTable compares it with the tag of the pivot under
        /// the active cell to decide whether the current pivot changed.
        /// </summary>
        public string Tag { get { return _tag; } }

        /// <summary>
        /// LoadCubeCache calls GetInMemoryTable on this inside its guarded block, so it has to be
        /// assigned before a server load; otherwise the load ends in the error message box.
        /// </summary>
        public InMemoryMetadata InMemoryMetadata { get; set; }
        public bool ChangingUnderlyingPivotTable { get; set; }

        /// <summary>
        /// Clipboard/drag format name that LookupCubeFieldFromDropData checks for and reads bytes
        /// from.
        /// </summary>
        private const string ExcelPivotTableFieldListFormat = "Excel_Pivot_Table_Fieldlist_Format";

        public PivotTableLabels PivotTableLabels { get; set; }

        /// <summary>
        /// Shared by all managers. It is set to true every time the static sheet-change handler
        /// runs and is never reset in this class, so it only records that the handler has run at
        /// least once.
        /// </summary>
        public static bool RanSheetChangeHandler 
        { 
            get { return _ranSheetChangeHandler; } 
            set { _ranSheetChangeHandler = value; } 
        }
        private static bool _ranSheetChangeHandler;

        /// <summary>
        /// The sheet that held the pivot table at construction. Its PivotTableUpdate event is
        /// subscribed in the constructor.
        /// </summary>
        private Excel.Worksheet _worksheet;
        /// <summary>
        /// The active workbook captured by InitializeCubeCacheAndViewModel. Later cube loads pass
        /// it to the CubeCache constructor and write the AsyncLoadComplete marker into it, so it
        /// stays null until that method has run.
        /// </summary>
        private Excel.Workbook _loadWorkbook;

        /// <summary>
        /// The live pivot table object. PivotTableExcel may replace it with the pivot under the
        /// active cell when this one stops answering.
        /// </summary>
        private Excel.PivotTable _pivotTable;
        private CubeConnection _cubeConnection;

        private CubeCacheViewModel _cubeCache;
        /// <summary>
        /// Measures registered through AddMeasure, keyed by measure name. The first registration of
        /// a name wins and later ones are ignored.
        /// </summary>
        private readonly Dictionary<string, MeasureCache> _measures;

        private PivotTableLayout _currentLayout;

        /// <summary>
        /// Last known pivot table name. It is refreshed on every successful PivotTableExcel read,
        /// so it still holds a value after the live object stops responding, unlike PivotTableName.
        /// </summary>
        private string _pivotTableName;
        private string _worksheetName;
        private string _tag;

        #endregion
       
        #region Properties 

        /// <summary>
        /// Guards cube cache construction. LoadCubeCache and LoadCubeCacheOnly take the write lock
        /// while building, and the constructor creates it, so every instance has one.
        /// </summary>
        public Thread LoadThread { get; set; }
        public ReaderWriterLockSlim LoadCubeCacheLock { get; set; }

        /// <summary>
        /// Set to true when the connection cannot be opened before a load. In this class only the
        /// constructor sets it back to false.
        /// </summary>
        public bool FailedConnection { get; set; }

        /// <summary>
        /// Snapshot of the pivot cache connection and command text. It is taken during
        /// initialization and on connection change, and HasPivotCacheBeenUpdated compares against
        /// it.
        /// </summary>
        public string ConnectionStringCached { get; set; }
        public string CommandTextCached { get; set; }

        public Excel.PivotTable PivotTableExcel 
        {
            get 
            {
                // Reading Name doubles as a liveness probe. If the wrapped object throws, the
                // getter falls back to the pivot table under the active cell, which may be another
                // table or null.
                try
                {
                    _pivotTableName = _pivotTable.Name;
                }
                catch (Exception)
                {
                    // This assignment bypasses the setter, so no PropertyChanged is raised when
                    // the fallback swaps the object.
                    _pivotTable = VividGlobals.VividAddIn.ApplicationInterface.ActiveCell.PivotTable;
                }

                return _pivotTable;
            }
            set
            {
                // PropertyChanged fires only when a different object is assigned. Reassigning the
                // same one is silent.
                if (value != _pivotTable)
                {
                    _pivotTable = value;
                    OnPropertyChanged("PivotTableExcel");
                }
            }
        }

        /// <summary>
        /// The CubeConnection is created on first use, so this property, PivotTableCubeConnection
        /// and InitializeCubeDef all share one connection instance.
        /// </summary>
        public AdomdConnection PivotTableAdomdConnection
        {
            get
            {
                if (_cubeConnection == null)
                {
                    _cubeConnection = new CubeConnection(this);
                }

                return _cubeConnection.PivotTableAdomdConnection;
            }
        }

        private Cube _amoCube;
        /// <summary>
        /// Lazily opens a management server using the ADOMD connection string, finds the database
        /// by name, then the cube by the cube definition's name. A successful lookup is cached. A
        /// failed connect or a missing cube definition returns null without caching, so the next
        /// read tries again.
        /// </summary>
        public Cube AmoCube
        {
            get
            {
                if (_amoCube == null)
                {
                    Microsoft.AnalysisServices.Server svr = new Microsoft.AnalysisServices.Server();

                    try
                    {
                        svr.Connect(PivotTableAdomdConnection.ConnectionString);
                    }
                    catch (AmoException aex)
                    {
                        // Connection failures are reported in a message box and turned into a null
                        // server, so the getter returns null instead of throwing.
                        System.Windows.Forms.MessageBox.Show("AMO exception " + aex);
                        svr = null;
                    }
                    catch (System.Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show("General exception " + ex);
                        svr = null;
                    }

                    if (svr == null || !svr.Connected) { return null; }

                    Database amoDatabase = svr.Databases.FindByName(PivotTableAdomdConnection.Database);

                    // With no cube definition yet, the cached one, or a fresh one from the
                    // connection, is fetched and stored before the cube is looked up by name.
                    if (CubeDef == null)
                    {
                        _cubeDef = InitializeCubeDef(true);
                    }

                    if (CubeDef == null) { svr.Disconnect(); return null; }

                    _amoCube = amoDatabase.Cubes.FindByName(CubeDef.Name);
                }

                return _amoCube;
            }
        }

        public CubeConnection PivotTableCubeConnection
        {
            get
            {
                if (_cubeConnection == null)
                {
                    _cubeConnection = new CubeConnection(this);
                }

                return _cubeConnection;
            }
        }

        /// <summary>
        /// Reads the name live from the wrapped object, so it is null when no pivot table is
        /// attached. PivotTableNameCached keeps the last value seen.
        /// </summary>
        public string PivotTableName
        {
            get { return _pivotTable != null ? _pivotTable.Name : null; }
        }

        public string PivotTableNameCached
        {
            get { return _pivotTableName; }
            set { _pivotTableName = value; }
        }

        /// <summary>
        /// Treats the table as OLAP when reading CubeFields succeeds. Any exception, including one
        /// from the PivotTableExcel fallback, yields false.
        /// </summary>
        public bool IsOlap
        {
            get
            {
                try
                {
#pragma warning disable 168
                    Excel.CubeFields cubeFields = PivotTableExcel.CubeFields;
#pragma warning restore 168
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public Excel.Worksheet Worksheet
        {
            get
            {
                return _worksheet;
            }
            set
            {
                if (value != _worksheet)
                {
                    _worksheet = value;
                    OnPropertyChanged("Worksheet");
                }
            }
        }

        public PivotTableLayout CurrentLayout
        {
            get
            {
                return _currentLayout;
            }
            set
            {
                if (value != _currentLayout)
                {
                    _currentLayout = value;
                    OnPropertyChanged("CurrentLayout");
                }
            }
        }

        private CubeDef _cubeDef;

        /// <summary>
        /// Has three outcomes: the stored definition when useCached is set and one exists; null
        /// when an earlier connect attempt failed (IsConnected is false, while null means no
        /// attempt yet); otherwise whatever the connection reports. The result is not stored here,
        /// so callers such as AmoCube and LoadCubeCache assign it to _cubeDef themselves.
        /// </summary>
        public CubeDef InitializeCubeDef(bool useCached)
        {
            // we will default to our cached cubedef if we asked for it
            if (useCached && _cubeDef != null) { return _cubeDef; }

            if (_cubeConnection == null)
            {
                _cubeConnection = new CubeConnection(this);
            }

            // if our connection is not connected, we will return a null cubedef -- if it is
            // null, that means that we have not tried to connect yet and we will try now.
            if (_cubeConnection.IsConnected != null && 
                _cubeConnection.IsConnected == false)
            { 
                return null; 
            }

            return _cubeConnection.PivotTableCubeDef;;
        }

        /// <summary>
        /// A plain field accessor with no lazy loading. Readers get null until InitializeCubeDef's
        /// result is assigned, and UpdateConnectionWithFromChangedConnectionString clears it to
        /// force a reload.
        /// </summary>
        public CubeDef CubeDef
        {
            get
            {
                return _cubeDef;
            }
            set
            {
                _cubeDef = value;
            }
        }

        public CubeCacheViewModel CubeCache
        {
            get { return _cubeCache; }
        }

        /// <summary>
        /// Convenience overload that lets the full method read the cached metadata from the active
        /// workbook.
        /// </summary>
        public CubeCacheViewModel InitializeCubeCacheAndViewModel()
        {
            return InitializeCubeCacheAndViewModel(null);
        }

        /// <summary>
        /// Gets the CubeCacheVieModel associated with the PivotTableExcel
        /// </summary>
        public CubeCacheViewModel InitializeCubeCacheAndViewModel(CubeCache source)
        {
            // Once a view model exists it is returned as is, so a later call with a different
            // source is ignored.
            if (_cubeCache != null) { return _cubeCache; }

            // The global loading flag stays set for the whole load and is cleared in the finally
            // block, even when a step throws.
            VividGlobals.GlobalProperties.LoadingMetadata = true;

            try
            {
                _loadWorkbook = VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook;

                var cubeCache = source;

                // Snapshots the current connection and command text so HasPivotCacheBeenUpdated
                // can later tell whether the user changed either one.
                if (_pivotTable != null)
                {
                    Excel.PivotCache pivotCache = _pivotTable.PivotCache();
                    CommandTextCached = pivotCache.CommandText;
                    ConnectionStringCached = pivotCache.Connection.ToString();
                }

                // With no caller-supplied cache, the metadata saved in the workbook under this
                // sheet and table name is used when present.
                if (cubeCache == null)
                { 
                    cubeCache = this.LoadCubeFromReport(VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook);
                }
                
                // Saved-metadata path. The saved cube is first brought up to the current version,
                // then wrapped, and its calculations are replayed into the pivot table before the
                // layout is synced.
                if (cubeCache != null)
                {
                    cubeCache = UpdateCubeIfOlderVersion(cubeCache);
                    _cubeCache = new CubeCacheViewModel(cubeCache);
                    _cubeCache.PivotTableManager = this;
                    // In VB.NET and C#, AddToUnderlyingPivotTable don't happen until after the LoadCubeCache
                    // function is called.  In F#, though, all the calculation items are added to this list
                    // with a bit of assumed state -- that there is a VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTableManager
                    // which is not the case when Excel is first opened and this function is called first
                    // time.  The event notification never happens that is required to put a 
                    // CurrentPivotTableManager in place.
                    // I would rather store the pivot table manager with the CubeCacheViewModel which is
                    // implicated by the "Vivid PivotTable Editor", but the right side refreshes from
                    // VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache which
                    // is required by the PivotTableEditor for other reasons described above.
                    if (VividGlobals.VividAddIn.PivotTableEditor != null)
                    {
                        VividGlobals.VividAddIn.PivotTableEditor.ViewModel = _cubeCache;
                    }

                    // Adds the saved calculated members and sets back into the pivot table. This
                    // must follow the view model assignment above because those additions rely on
                    // the manager being reachable.
                    InitializeCalculationsFromCubeCache(cubeCache);

                    // The server is only consulted when the pivot cache is set to refresh on file
                    // open; otherwise the saved metadata is trusted.
                    if (PivotTableExcel.PivotCache().RefreshOnFileOpen)
                    {
                        LoadCubeFromServerIfNecessary();
                    }

                    CompleteSynchronizationOfLoadedPivotTable(this);
                }
                else
                {
                    // No saved metadata: the cache is built from the server instead. Clone
                    // operations skip this, so _cubeCache stays null for clones.
                    _worksheetName = _pivotTable.Parent.Name;
                    _pivotTableName = PivotTableName;

                    if (!VividGlobals.InCloneOperation)
                    {
                        LoadCubeCache();
                        // Without a cube definition the add-in editor is hidden and disabled, and
                        // Excel's own field list is shown in its place.
                        if (CubeDef == null)
                        {
                            Globals.Ribbons.VividRibbon.PivotTableEditorVisibility = false;
                            Globals.Ribbons.VividRibbon.PivotTableEditorToggle.Enabled = false;
                            VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook.ShowPivotTableFieldList = true;
                        }
                    }
                }
            }
            finally
            {
                VividGlobals.GlobalProperties.LoadingMetadata = false;
            }

            return _cubeCache;
        }

        /// <summary>
        /// Counts the saved cache as older when its major version is lower, or when the major
        /// versions match and its minor version is lower. For example, saved 1.9 against current
        /// 2.0 counts, as does 2.0 against 2.1, but 2.1 against 2.1 does not. An older cache is
        /// merged with a fresh server load when one can be made; otherwise it is returned
        /// unchanged.
        /// </summary>
        private CubeCache UpdateCubeIfOlderVersion(CubeCache cube)
        {
            if (cube.MajorVersion < Model.CubeCache.CurrentMajorVersion ||
                (cube.MajorVersion == Model.CubeCache.CurrentMajorVersion &&
                cube.MinorVersion < Model.CubeCache.CurrentMinorVersion))
            {
                CubeCache newCube = null;
                if (!VividGlobals.InCloneOperation)
                { 
                    newCube = LoadCubeCacheOnly(); 
                }

                if (newCube != null)
                { 
                    cube = MergeCubes(cube, newCube); 
                }
            }

            return cube;
        }

        /// <summary>
        /// Merges in place. Every dimension and measure of the main cube takes updates from the
        /// fresh cube, and the same main instance is returned.
        /// </summary>
        private static CubeCache MergeCubes(CubeCache mainCube, CubeCache cubeUpdate)
        {
            if (cubeUpdate == null)
            {
                return mainCube;
            }

            foreach (DimensionCache dimension in mainCube.Dimensions)
            {
                dimension.MergeCubes(cubeUpdate);
            }
            foreach (MeasureCache measureCache in mainCube.Measures)
            {
                measureCache.MergeCubes(cubeUpdate);
            }

            return mainCube;
        }

        /// <summary>
        /// Reloads from the server when the server definition's LastUpdated is later than the
        /// cache's, or when CheckAndUpdateCubeDefCounts reports a difference. It uses the manager
        /// stored on the cache itself, and does nothing without a cache or a cube definition.
        /// </summary>
        public void LoadCubeFromServerIfNecessary()
        {
            if (CubeCache == null) { return; }

            CubeCache curCubeCache = CubeCache.CubeCache;

            if (curCubeCache.PivotTableManager != null && 
                curCubeCache.PivotTableManager.CubeDef != null)
            {
                DateTime lastUpdated = curCubeCache.PivotTableManager.CubeDef.LastUpdated;
                if (lastUpdated > curCubeCache.LastUpdated ||
                    curCubeCache.CheckAndUpdateCubeDefCounts(curCubeCache.PivotTableManager.CubeDef))
                {
                    LoadCubeFromServerAndSync();
                }
            }
        }

        /// <summary>
        /// The old model and view model are captured before reloading because LoadCubeCache(true)
        /// replaces _cubeCache. The freshly built cache and view model then copy state from those
        /// originals.
        /// </summary>
        public void LoadCubeFromServerAndSync()
        {
            CubeCache origCubeCache = CubeCache.CubeCache;
            CubeCacheViewModel origCubeVm = CubeCache;
            origCubeCache.PivotTableManager.LoadCubeCache(true);
            origCubeCache.PivotTableManager.CubeCache.CubeCache.SyncToSourceCube(origCubeCache);
            origCubeCache.PivotTableManager.CubeCache.SyncToSourceCubeViewModel(origCubeVm);
        }

        private CubeCache LoadCubeFromReport(Excel.Workbook workbook)
        {
            _worksheetName = _pivotTable.Parent.Name;
            _pivotTableName = PivotTableName;
            return LoadCubeFromReport(workbook, _worksheetName, _pivotTableName);
        }

        /// <summary>
        /// The lookup key is the cube namespace key followed by "Sheet!Table". For example, sheet
        /// "Sales" and table "PT1" give the key ending in "Sales!PT1". Only the first stored string
        /// is parsed. If the first schema namespace yields nothing, or a cube with no measures and
        /// no dimensions, it is parsed again with the second namespace. Returns null when nothing
        /// is stored under the key.
        /// </summary>
        public static CubeCache LoadCubeFromReport(Excel.Workbook workbook, string worksheetName, string pivotTableName)
        {
            string nameKeyForPivotTable = VividAddIn.IxvatroCubeNamespaceKey + worksheetName + "!" + pivotTableName;
            var cubeStrings = ExcelDataStore.LoadStringsFromExcelWorkbook(workbook, nameKeyForPivotTable);
            if (cubeStrings.Count > 0)
            {
                var cube = AstParser.Parse(cubeStrings[0], "http://schemas.ixvatro.com/VividCubeModel.xsd", typeof(CubeCache), true) as CubeCache;
                if (cube == null || (cube.Measures.Count == 0 && cube.Dimensions.Count == 0))
                {
                    cube = AstParser.Parse(cubeStrings[0], "http://tempuri.org/VividModel", typeof(CubeCache), true) as CubeCache;
                }
                return cube;
            }
            return null;
        }

        /// <summary>
        /// Dimensions are replayed before measures, each one adding its own calculated items to the
        /// pivot table.
        /// </summary>
        public static void InitializeCalculationsFromCubeCache(CubeCache cube)
        {
            foreach (DimensionCache dimension in cube.Dimensions)
            {
                dimension.AddToUnderlyingPivotTable();
            }

            foreach (MeasureCache measure in cube.Measures)
            {
                measure.AddToUnderlyingPivotTable();
            }
        }

        /// <summary>
        /// Builds a bare CubeCache for merging. It creates no view model, loads no calculated items
        /// and leaves _cubeCache untouched. It does not fetch a missing cube definition, so it
        /// returns null when none is set, when the connection cannot open, or after a construction
        /// error has been shown.
        /// </summary>
        internal CubeCache LoadCubeCacheOnly()
        {
            if (!PivotTableCubeConnection.EnsureOpen())
            {
                FailedConnection = true;
                return null;
            }

            LoadCubeCacheLock.EnterWriteLock();
            CubeCache cubeCache = null;
            try
            {
                if (CubeDef == null)
                { 
                    // Returning here still runs the finally block, so the write lock is released.
                    return null; 
                }

                cubeCache = new CubeCache(CubeDef, _loadWorkbook, this);
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format(CultureInfo.CurrentCulture, "Error loading cube metadata: {0}", ex.Message), "Error loading cube", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                LoadCubeCacheLock.ExitWriteLock();
            }

            return cubeCache;
        }
        internal void LoadCubeCache()
        {
            LoadCubeCache(false);
        }

        /// <summary>
        /// Builds the cube cache from the server when none exists, or always when
        /// ignoreNonNullCubeCache is set. Construction runs under the write lock. The editor
        /// hand-off and the AsyncLoadComplete marker follow after the lock is released, and each
        /// stage reports its own errors in a message box.
        /// </summary>
        internal void LoadCubeCache(bool ignoreNonNullCubeCache)
        {
            if (!PivotTableCubeConnection.EnsureOpen())
            {
                FailedConnection = true;
                return;
            }

            // The cube cache is built only when none exists yet or the caller forces a rebuild.
            if (_cubeCache == null || ignoreNonNullCubeCache)
            {
                LoadCubeCacheLock.EnterWriteLock();

                try
                {
                    if (CubeDef == null) 
                    {
                        _cubeDef = InitializeCubeDef(true);
                    }

                    if (CubeDef == null)
                    {
                        return;
                    }

                    // The order matters: the cache is wrapped first, then calculated items are
                    // loaded, then hidden items are hidden, and only then are drillthrough columns
                    // filled from the loaded metadata.
                    _cubeCache = new CubeCacheViewModel(new CubeCache(CubeDef, _loadWorkbook, this));
                    _cubeCache.CubeCache.LoadCalculatedItems();
                    _cubeCache.CubeCache.HideHiddenItemsAfterLoad();                               
                    _cubeCache.CubeCache.PopulateDrillthroughColumns();

                    InMemoryMetadata.GetInMemoryTable(Workbook, this);                    
                }
                catch (Exception ex)
                {
                    MessageBox.Show(String.Format(CultureInfo.CurrentCulture, "Error loading cube metadata: {0}", ex.Message), "Error loading cube", MessageBoxButtons.OK, MessageBoxIcon.Error);                    
                }
                finally
                {
                    LoadCubeCacheLock.ExitWriteLock();
                }

                // The editor is pointed at the new view model only when this pivot table's
                // workbook is the active one.
                try
                {
                    if (VividGlobals.VividAddIn.PivotTableEditor != null && VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook.Name == Workbook.Name)
                    {
                        // In VB.NET and C#, AddToUnderlyingPivotTable don't happen until after the LoadCubeCache
                        // function is called.  In F#, though, all the calculation items are added to this list
                        // with a bit of assumed state -- that there is a VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTableManager
                        // which is not the case when Excel is first opened and this function is called first
                        // time.  The event notification never happens that is required to put a 
                        // CurrentPivotTableManager in place.
                        // I would rather store the pivot table manager with the CubeCacheViewModel which is
                        // implicated by the "Vivid PivotTable Editor", but the right side refreshes from
                        // VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache which
                        // is required by the PivotTableEditor for other reasons described above.
                        VividGlobals.VividAddIn.PivotTableEditor.ViewModel = _cubeCache;
                    }

                    // Writing "Sheet!Table" into the AsyncLoadComplete hidden sheet raises a sheet
                    // change. Application_SheetChange then completes the layout sync for this
                    // manager.
                    CreateNewSheetForAsyncLoadCompleteEvent(_loadWorkbook, _worksheetName + "!" + _pivotTableName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(String.Format(CultureInfo.CurrentCulture, "Error finishing load of cube metadata: {0}", ex.Message), "Error loading cube", MessageBoxButtons.OK, MessageBoxIcon.Error);                    
                }
            }
        }

        /// <summary>
        /// Resnapshots the pivot cache, then drops the cache, the cube definition and the
        /// connection. LoadCubeCache skips building while _cubeCache is set and reuses any existing
        /// connection, so all three have to be cleared first for the rebuild to use the new
        /// connection string.
        /// </summary>
        public void UpdateConnectionWithFromChangedConnectionString()
        {
            var pivotCache = PivotTableExcel.PivotCache();
            ConnectionStringCached = pivotCache.Connection.ToString();
            CommandTextCached = pivotCache.CommandText;
            _cubeCache = null;
            CubeDef = null;
            if (_cubeConnection != null)
            {
                _cubeConnection.ClearConnectionString();
                _cubeConnection = null;
            }
            LoadCubeCache();
        }

        /// <summary>
        /// Hidden sheets act as a message channel: cell A1 holds a "Sheet!Table" key, and the
        /// manager is found by workbook and key. AsyncLoadComplete finishes a load,
        /// ConnectionChanged rebuilds after a connection change, and DoIsolateRowOrColumn runs that
        /// transform. Any exception is swallowed so the change event never fails.
        /// </summary>
        private static void Application_SheetChange(object sheet, Excel.Range target)
        {
            _ranSheetChangeHandler = true;

            try
            {
                var worksheet = sheet as Excel.Worksheet;
                // Events from chart sheets or other non-worksheet sheets, and from sheets not
                // under a workbook, are ignored.
                if (worksheet == null) { return; }

                var workbook = worksheet.Parent as Excel.Workbook;
                if (workbook == null) { return; }

                if (worksheet.Name == "AsyncLoadComplete")
                {
                    var nameKeyForPivotTable = worksheet.GetRange("A1").Value;
                    var manager = VividGlobals.VividAddIn.ContextManager.PivotTableManagers[new KeyValuePair<Excel.Workbook, string>(workbook, nameKeyForPivotTable)];

                    CompleteSynchronizationOfLoadedPivotTable(manager);
                }

                if (worksheet.Name == "ConnectionChanged")
                {
                    var nameKeyForPivotTable = worksheet.GetRange("A1").Value;
                    var manager = VividGlobals.VividAddIn.ContextManager.PivotTableManagers[new KeyValuePair<Excel.Workbook, string>(workbook, nameKeyForPivotTable)];
                    // A missing manager is reported to the user with the table key and stops the
                    // handler.
                    if (manager == null)
                    {
                        MessageBox.Show("Unable to change connection.  Please contact support@vivid.example : " + nameKeyForPivotTable, "Unable to change connection", MessageBoxButtons.OK);
                        return;

                    }
                    manager.UpdateConnectionWithFromChangedConnectionString();
                    return;
                }

                if (worksheet.Name == "DoIsolateRowOrColumn")
                {
                    var nameKeyForPivotTable = worksheet.GetRange("A1").Value;
                    var manager = VividGlobals.VividAddIn.ContextManager.PivotTableManagers[new KeyValuePair<Excel.Workbook, string>(workbook, nameKeyForPivotTable)];
                    Transforms.IsolateRowOrColumn.DoIsolateRowOrColumn(manager, manager, null, null);
                }
            }
            catch (Exception)
            {                
                
            }
        }

        /// <summary>
        /// Points the overlay at the current layout, then syncs from the pivot table into the cube
        /// cache lists. A second sync goes back into the pivot table when a row or column named set
        /// still needs date intelligence set up this session. Finally the context change is raised
        /// when the active cell's pivot table has a different tag from this one.
        /// </summary>
        private static void CompleteSynchronizationOfLoadedPivotTable(PivotTableManager pivotTableManager)
        {
            if (pivotTableManager == null) { return; }

            if (pivotTableManager.CubeCache.PivotTableOverlay != null)
            {
                pivotTableManager.CubeCache.PivotTableOverlay.ViewModel.PivotTableLayout =
                    pivotTableManager.CurrentLayout;
            }
            pivotTableManager.CurrentLayout.Sync(pivotTableManager.PivotTableExcel, 
                PivotTableUpdatee.CubeCacheList);

            if (IsDateIntelligenceUpdateRequired(pivotTableManager.CurrentLayout.RowsRegion) ||
                IsDateIntelligenceUpdateRequired(pivotTableManager.CurrentLayout.ColumnsRegion))
            {
                pivotTableManager.CurrentLayout.Sync(pivotTableManager.PivotTableExcel, 
                    PivotTableUpdatee.PivotTable, true);
            }

            try
            {
                // Any failure reading the pivot table under the active cell, such as a cell
                // outside any pivot, is ignored and leaves the current context unchanged.
                var activePivotTable = VividGlobals.VividAddIn.ApplicationInterface.ActiveCell.PivotTable;
                if (activePivotTable.Tag != pivotTableManager.Tag)
                {
                    VividGlobals.VividAddIn.ContextManager.OnCurrentPivotTableChanged();
                }
            }
            catch (Exception)
            {
                
            }
    }

        /// <summary>
        /// This method has been introduced to update the Pivot Table without a reverse sync 
        /// The problem which we are facing with the problem that Sync on DimensionItemRegion object is not working confirectly.
        /// While reverse sync the items are not added in the NamedSetRegion.NamedSetItems collection due to some issues with object->expression asts.
        /// </summary>
        public void UpdatePivotTableNoReverseSync()
        {
            //set flag to true
            bool disableFullReverseSync = this.CurrentLayout.DisableFullReverseSync;
            // Full reverse sync is switched off only around Update, then the caller's previous
            // setting is put back. Update is skipped entirely when the pivot cache is not
            // connected.
            this.CurrentLayout.DisableFullReverseSync = true;
            if (this.PivotTableExcel.PivotCache().IsConnected)
            {
                this.PivotTableExcel.Update();
            }
            //revert the flag to its original state
            this.CurrentLayout.DisableFullReverseSync = disableFullReverseSync;
        }

        /// <summary>
        /// True when any named set in the region carries a date intelligence value that has not
        /// been initialized in this session. Other region items are skipped.
        /// </summary>
        private static bool IsDateIntelligenceUpdateRequired(DimensionItemRegion region)
        {
            foreach (Object regionItem in region.Items)
            {
                var namedSetVm = regionItem as NamedDimensionSetViewModel;
                if (namedSetVm != null &&
                    namedSetVm.DateIntelligenceValue != null &&
                    !namedSetVm.NamedDimensionSet.DateIntelligenceInitializedThisSession)
                {
                    return true;
                }
            }

            return false;
        } 

        private static void CreateNewSheetForAsyncLoadCompleteEvent(Excel.Workbook workbook, string pivotTableKey)
        {
            Helper.WriteValueOnHiddenSheet(workbook, "AsyncLoadComplete", pivotTableKey);
        }

        /// <summary>
        /// Returns the pivot table's query text. When the setting is on, each calculated member is
        /// injected as "MEMBER name as formula". If the query already starts with "with" (checked
        /// case-insensitively), the members go in at index 5, after that word and one following
        /// character. Otherwise a "WITH" block is put in front. Returns null with no pivot table or
        /// on any error.
        /// </summary>
        public string MdxQuery
        {
            get
            {
                try
                {
                    if (_pivotTable != null)
                    {
                        var mdxQuery = new StringBuilder(_pivotTable.Mdx);
                        if (Properties.Settings.Default.MdxQueryIncludeVividCalculations)
                        {
                            if (_pivotTable.CalculatedMembers.Count > 0)
                            {
                                var calculationStringBuilder = new StringBuilder();
                                foreach (Excel.CalculatedMember calculatedMember in _pivotTable.CalculatedMembers)
                                {
                                    calculationStringBuilder.AppendFormat("MEMBER {0} as {1}\r\n", calculatedMember.Name, calculatedMember.Formula);
                                }

                                // For example, with one member named [Measures].[X] and formula
                                // 1+1, a query "SELECT ..." becomes "WITH", line break, "MEMBER
                                // [Measures].[X] as 1+1", line break, then "SELECT ...".
                                if (mdxQuery.ToString().StartsWith("with", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    mdxQuery.Insert(5, calculationStringBuilder.ToString());
                                }
                                else
                                {
                                    calculationStringBuilder.Insert(0, "WITH\r\n");
                                    mdxQuery.Insert(0, calculationStringBuilder.ToString());
                                }
                            }
                        }

                        return mdxQuery.ToString();
                    }
                }
                catch (System.Exception)
                {
                    return null;
                }

                return null;
            }
        }

        /// <summary>
        /// True only when both snapshots exist and the live connection or command text now differs
        /// from them by ordinal, case-sensitive comparison. Missing snapshots, a missing pivot
        /// table or cache, or any exception all give false.
        /// </summary>
        public bool HasPivotCacheBeenUpdated()
        {
            try
            {
                if (ConnectionStringCached == null ||
                CommandTextCached == null)
                {
                    return false;
                }

                if (PivotTableExcel == null)
                {
                    return false;
                }
                Excel.PivotCache cache = PivotTableExcel.PivotCache();
                if (cache == null || cache.CommandText == null || cache.Connection == null)
                {
                    return false;
                }

                if (!cache.Connection.ToString().Equals(ConnectionStringCached) ||
                    !cache.CommandText.Equals(CommandTextCached))
                {
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Lists only hierarchy fields that are not hidden. If enumeration fails partway, the names
        /// gathered so far are returned.
        /// </summary>
        internal List<string> FieldNames
        {
            get
            {
                var cubeFieldList = new List<string>();
                try
                {
                    foreach (Excel.CubeField @field in _pivotTable.CubeFields)
                    {
                        if (@field.CubeFieldType == Excel.CubeFieldType.Hierarchy && @field.Orientation != Excel.PivotFieldOrientation.Hidden)
                        {
                            cubeFieldList.Add(@field.Name);
                        }
                    }
                }
                catch (System.Exception)
                {
                    return cubeFieldList;
                }

                return cubeFieldList;
            }
        }

        /// <summary>
        /// Builds a fresh list on every read. The name fills both FullyQualifiedName and
        /// NameInCube, and the formula is copied into Expression too. The list is empty when no
        /// pivot table is attached.
        /// </summary>
        public List<Calculation> Calculations
        {
            get
            {
                var calculatedMembers = new List<Calculation>();
                if (_pivotTable != null)
                {
                    foreach (Excel.CalculatedMember calculatedMember in _pivotTable.CalculatedMembers)
                    {
                        var calculation = new Calculation();
                        calculation.FullyQualifiedName = calculatedMember.Name;
                        calculation.NameInCube = calculatedMember.Name;
                        calculation.Formula = calculatedMember.Formula;
                        calculation.Expression = calculation.Formula;
                        calculation.MemberType = calculatedMember.Type;
                        calculatedMembers.Add(calculation);
                    }
                }
                return calculatedMembers;
            }
        }

        /// <summary>
        /// The pivot table's parent is the sheet and the sheet's parent is the workbook. Reading
        /// through PivotTableExcel may use the active-cell fallback.
        /// </summary>
        public Excel.Workbook Workbook
        {
            get
            {
                return PivotTableExcel.Parent.Parent as Excel.Workbook;
            }
        }

        /// <summary>
        /// Hides the matching cube field first, ignoring failure when the name is not a field, then
        /// deletes the member and updates the pivot table. Nothing happens when no calculated
        /// member has that name.
        /// </summary>
        internal void DeleteCalculationOrNamedSet(string fullyQualifiedName)
        {
            var memberToDelete = GetCalculatedMember(fullyQualifiedName);
            if (memberToDelete != null)
            {
                try
                {
                    var field = _pivotTable.CubeFields[fullyQualifiedName];
                    if (field != null)
                    {
                        field.Orientation = Excel.PivotFieldOrientation.Hidden;
                    }
                }
                catch (System.Exception)
                {
                }
                memberToDelete.Delete();
                _pivotTable.Update();
                
            }
        }


        /// <summary>
        /// Returns false when the calculation could not be added or updated. Calculated members are
        /// made visible so the new one can appear. If RefreshTable reports false, the pivot table
        /// is refetched from the active cell and refreshed once more. That second refresh's result
        /// is not checked, so true still follows.
        /// </summary>
        public bool UpdateCalculatedMembersList(Calculation calculation, string location, bool isRealCalculation)
        {
            var addedOrUpdated = calculation.AddOrUpdateCalculation(this, location, isRealCalculation);
            if (!addedOrUpdated)
            {
                return false;
            }

            if (!_pivotTable.ViewCalculatedMembers)
            {
                _pivotTable.ViewCalculatedMembers = true;
            }
            
            try
            {
                if (!_pivotTable.RefreshTable())
                {
                    PivotTableExcel = VividGlobals.VividAddIn.ApplicationInterface.ActiveCell.PivotTable;
                    PivotTableExcel.RefreshTable();
                }
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The collection indexer throws for an unknown name, so a missing member, or no pivot
        /// table, gives null.
        /// </summary>
        internal Excel.CalculatedMember GetCalculatedMember(string name)
        {
            try
            {
                if (_pivotTable != null)
                {
                    return _pivotTable.CalculatedMembers[name];
                }
            }
            catch (System.Exception)
            {
            }

            return null;
        }
    

        /// <summary>
        /// Passes Missing.Value for the third optional argument so it takes its default. A
        /// calculated set is also registered as a cube field, with optionalName as its caption. Any
        /// failure returns null.
        /// </summary>
        internal Excel.CalculatedMember AddCalculatedMemberToUnderlyingPivotTable(string fullyQualifiedName, string formula, Excel.CalculatedMemberType memberType, string optionalName)
        {
            try
            {
                var calculatedMember = _pivotTable.CalculatedMembers.Add(fullyQualifiedName, formula, System.Reflection.Missing.Value, memberType);

                if (memberType == Excel.CalculatedMemberType.CalculatedSet)
                {
                    _pivotTable.CubeFields.AddSet(fullyQualifiedName, optionalName);
                }

                return calculatedMember;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Checks the cube fields, not the calculated members collection. The name exists when the
        /// indexer does not throw.
        /// </summary>
        internal bool IsThereMemberWithThisName(string measureName)
        {
            try
            {
#pragma warning disable 168
                var calculatedMember = _pivotTable.CubeFields[measureName];
#pragma warning restore 168
            }
            catch (System.Exception)
            {
                return false;
            }

            return true;
        }
        #endregion      

        /// <summary>
        /// Runs once per application domain, the first time the type is used, so the add-in globals
        /// must be ready by then. A single static handler serves every manager.
        /// </summary>
        static PivotTableManager()
        {
            VividGlobals.VividAddIn.ApplicationInterface.SheetChange += Application_SheetChange;
        }

        /// <summary>
        /// Order matters here. _pivotTable is set before PivotTableExcel so the setter sees no
        /// change and raises nothing, the layout is built after the table is known, and the lock is
        /// created for the loads that follow construction.
        /// </summary>
        public PivotTableManager(Excel.PivotTable pivotTable)
        {
            _worksheet = pivotTable.Parent;
            _worksheet.PivotTableUpdate += PivotTableManager_PivotTableUpdate;

            _pivotTable = pivotTable;
            _tag = pivotTable.Tag;

            _measures = new Dictionary<string, MeasureCache>();
            PivotTableExcel = pivotTable;

            CurrentLayout = new PivotTableLayout(pivotTable, this);

            FailedConnection = false;
            LoadCubeCacheLock = new ReaderWriterLockSlim();
        }

        /// <summary>
        /// Unions the visible item names of every slicer on the pivot table. Slicers whose item
        /// list cannot be read are skipped, and null is returned when there is no pivot table or
        /// slicer collection.
        /// </summary>
        public HashSet<string> GetSlicersVisibleItemsSet() 
        {
            if (PivotTableExcel == null || PivotTableExcel.Slicers == null) { return null; }

            var returnSet = new HashSet<string>();

            foreach (Ixvatro.ReportInterface.Slicer slicer in PivotTableExcel.Slicers)
            {
                try
                {
#pragma warning disable 168
                    var array = slicer.SlicerCache.VisibleSlicerItemsList as System.Array;
#pragma warning restore 168
                    if (array != null)
                    {
                        foreach (var item in array)
                        {
                            var itemString = item as string;
                            if (itemString != null)
                            {
                                returnSet.Add(itemString);
                            }
                        }
                    }
                }
                catch (System.Exception)
                {
                }
            }
            return returnSet;
        }

        /// <summary>
        /// The sheet event fires for every pivot table on the sheet, so updates to other tables are
        /// filtered out by name. A sync runs during file open when the cache refreshes on open, or
        /// always for tabular in-memory models. IsOpening is forced on during the sync and restored
        /// in the finally block.
        /// </summary>
        private void PivotTableManager_PivotTableUpdate(Excel.Worksheet workseet, Excel.PivotTable target)
        {
            if (!PivotTableName.Equals(target.Name))
            {
                return;
            }

            if (Properties.Settings.Default.DisableVividPte)
            {
                return;
            }

            if (!this.IsOlap) { return; }

            var contextItem = VividGlobals.VividAddIn.ContextManager.LookupOrDefault(Workbook);
            bool oldIsOpeningValue = contextItem.IsOpening;

            if ((oldIsOpeningValue && target.PivotCache().RefreshOnFileOpen) ||
                (CubeCache != null && CubeCache.IsVertipaq))
            {
                contextItem.IsOpening = true;
                try
                {
                    CurrentLayout.Sync(target, PivotTableUpdatee.CubeCacheList);
                    LoadCubeFromServerIfNecessary();
                }
                finally
                {
                    contextItem.IsOpening = oldIsOpeningValue;
                }
            }
        }

        /// <summary>
        /// Builds a one-tuple query fragment for a pivot cell. Row items are read from last to
        /// first and only the first item seen per hierarchy path is kept; column items follow the
        /// same rule. The data field comes last. For example, rows r1 (outer) and r2 (inner) on
        /// different hierarchies, column c1 and data field m give "(r2,r1,c1,m) ON COLUMNS". With
        /// no row or column items the result is "(m) ON COLUMNS".
        /// </summary>
        public static string GetMdx(Excel.PivotCell cell)
        {
            if (cell == null)
            {
                return null;
            }

            var items = new List<Excel.PivotItem>();
            var columns = new List<Excel.PivotItem>();
            if (cell.RowItems != null)
            {
                // The item collections are 1-based, so the loop runs from Count down to 1,
                // innermost item first.
                for (var i = cell.RowItems.Count; i > 0; i--)
                {
                    var addItem = true;
                    foreach (var item in items)
                    {
                        if (Helper.GetHierarchyPath(item.Parent.Value) == Helper.GetHierarchyPath(cell.RowItems[i].Parent.Value))
                        {
                            addItem = false;
                            break;
                        }
                    }
                    if (addItem)
                    {
                        items.Add(cell.RowItems[i]);
                    }
                }
            }


            if (cell.ColumnItems != null)
            {
                for (var i = cell.ColumnItems.Count; i > 0; i--)
                {
                    var addItem = true;
                    foreach (var item in columns)
                    {
                        if (Helper.GetHierarchyPath(item.Parent.Value) == Helper.GetHierarchyPath(cell.ColumnItems[i].Parent.Value))
                        {
                            addItem = false;
                            break;
                        }
                    }
                    if (addItem)
                    {
                        columns.Add(cell.ColumnItems[i]);
                    }
                }
            }

            var mdxCrossjoin = new StringBuilder();
            mdxCrossjoin.Append("(");

            var first = true;
            foreach (var item in items)
            {
                if (!first)
                {
                    mdxCrossjoin.Append(",");
                }
                first = false;
                mdxCrossjoin.Append(item.Value);
            }
            foreach (var item in columns)
            {
                if (!first)
                {
                    mdxCrossjoin.Append(",");
                }
                first = false;
                mdxCrossjoin.Append(item.Value);
            }

            // Adds the separator before the data field only when some row or column item was
            // already written.
            if (!first)
            {
                mdxCrossjoin.Append(",");
            }

            mdxCrossjoin.Append(cell.DataField.Value);

            mdxCrossjoin.Append(") ON COLUMNS");

            return mdxCrossjoin.ToString();
        }

        /// <summary>
        /// Labels come from the current range selection, checked only through the active cell being
        /// non-null. The result, or null, is also stored on PivotTableLabels.
        /// </summary>
        public PivotTableLabels GetPivotLabels()
        {
            PivotTableLabels labels = null;
            if (VividGlobals.VividAddIn.ApplicationInterface.ActiveCell != null)
            {
                labels = PivotTableCellLabels(VividGlobals.VividAddIn.ApplicationInterface.RangeSelection);
            }
            this.PivotTableLabels = labels;
            return labels;
        }

        /// <summary>
        /// Tries two ways for each axis. For columns it first tries the cells of the selection's
        /// column line (skipping subtotals), then the cell's column items. For rows it first tries
        /// the upward walk in PivotTableLabelsCreationForRows, then the cell's row items.
        /// IsColumnHeader and IsRowHeader record whether either way succeeded for that axis.
        /// Returns null only on an unexpected outer failure.
        /// </summary>
        public PivotTableLabels PivotTableCellLabels(Excel.Range rangeSelection)
        {
            try
            {
                if (rangeSelection == null) { return null; }
                
                bool initializedColumns = false;
                bool initializedRows = false;
                
                Excel.Range cell = rangeSelection;
                var labels = new PivotTableLabels();

                // cell.PivotCell could be null, so this is encapsulated in a try/catch
                try
                {
                    foreach (Excel.PivotCell pivotCell in cell.PivotCell.PivotColumnLine.PivotLineCells)
                    {
                        if (pivotCell.PivotCellType != Excel.PivotCellType.PivotCellSubtotal)
                        {
                            labels.ColumnLabels.Add(pivotCell.PivotItem.Name, pivotCell.PivotItem);                            
                        }
                    }

                    initializedColumns = true;
                }
                catch (System.Exception ex)
                { }

                try
                {
                    PivotTableLabelsCreationForRows(cell, labels);
                    initializedRows = true;
                }
                catch (System.Exception)
                { }
                
                if (!initializedColumns)
                {
                    try
                    {
                        foreach (Excel.PivotItem col in cell.PivotCell.ColumnItems)
                        {
                            labels.ColumnLabels.Add(col.Name, col);
                        }

                        initializedColumns = true;
                    }
                    catch (System.Exception ex)
                    {
                    }
                }

                if (!initializedRows)
                {
                    try
                    {
                        foreach (Excel.PivotItem row in cell.PivotCell.RowItems)
                        {
                            labels.RowLabels.Add(row.Name, row);
                        }

                        initializedRows = true;
                    }
                    catch (System.Exception)
                    {
                    }
                }

                labels.IsColumnHeader = initializedColumns;
                labels.IsRowHeader = initializedRows;

                return labels;
            }
            catch (System.Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Adds the selected cell's item, finds its field's position in the rows region, then walks
        /// up the sheet one row at a time. For each outer field in turn, it adds the first item
        /// above that belongs to it. For example, with rows [Country, State, City] and the cell on
        /// a City item, the position is 2 and becomes 1. The walk adds the nearest State item
        /// above, then the nearest Country item, then stops.
        /// </summary>
        public void PivotTableLabelsCreationForRows(Excel.Range cells, PivotTableLabels pivotTableLabels)
        {
            var firstRow = cells.PivotCell.PivotItem;
            pivotTableLabels.RowLabels.Add(firstRow.Name, firstRow);

            var rowsRegion = this.CurrentLayout.RowsRegion;

            int index;
            bool found = false;
            for (index = 0; index < rowsRegion.Items.Count; index++)
            {
                if (rowsRegion.Items[index].Name == firstRow.Parent.CubeField.Value || 
                    rowsRegion.Items[index].Name == Helper.StripBrackets(firstRow.Parent.CubeField.Value))
                {
                    found = true;
                    break;
                }
            }
            if (found)
            {
                index--;
            }

            int i = -1;
            while (index >= 0)
            {
                try
                {
                    // The walk stops before going above worksheet row 1. Rows that are not pivot
                    // cells throw and are skipped.
                    if (cells.Row + i < 1) { break; }

                    Excel.PivotItem p = cells.GetOffset(i, 0).PivotCell.PivotItem;
                    if (rowsRegion.Items[index].Name == p.Parent.CubeField.Value)
                    {
                        pivotTableLabels.RowLabels.Add(p.Name, p);
                        index--;
                    }
                }
                catch (System.Exception ex)
                {
                }
                i--;
            }
        }

        /// <summary>
        /// Creates a new pivot cache in the active workbook that reuses the source table's workbook
        /// connection, builds the table at the given cell, and copies the calculated-members
        /// visibility. With a null manager, the current context's pivot table is used. Any failure
        /// returns null.
        /// </summary>
        public static Excel.PivotTable CreatePivotTable(PivotTableManager pivotTableManager, string pivotTableName, Excel.Worksheet pivotTableSheet, string pivotTableCellCoordinate)
        {
            try
            {
                PivotTableManager manager;
                if (pivotTableManager == null)
                {
                    manager = VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable;
                }
                else
                {
                    manager = pivotTableManager;
                }

                var pvCache = VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook.PivotCaches().Create(Excel.PivotTableSourceType.External,
                                                                                                               manager._pivotTable.PivotCache().WorkbookConnection,
                                                                                                               Excel.PivotTableVersionList.PivotTableVersion12);
               var pivot = pvCache.CreatePivotTable
                    (pivotTableSheet.GetRange(pivotTableCellCoordinate, "A1"),
                    pivotTableName,
                    null,
                    Excel.PivotTableVersionList.PivotTableVersion12);

                if (pivot != null)
                {
                    pivot.ViewCalculatedMembers = manager.PivotTableExcel.ViewCalculatedMembers;
                }
                return pivot;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike CreatePivotTable, this opens a separate connection. It is built from "OLEDB;"
        /// plus the ADOMD connection string, with the cube name as command text and the cube
        /// command type, and the connection is kept open. A null manager falls back to the current
        /// context's pivot table, and failures return null.
        /// </summary>
        public static Excel.PivotTable CreatePivotTableNewConnection(PivotTableManager pivotTableManager, string pivotTableName, Excel.Worksheet pivotTableSheet, string pivotTableCellCoordinate)
        {
            try
            {
                PivotTableManager manager;
                if (pivotTableManager == null)
                {
                    manager = VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable;
                }
                else
                {
                    manager = pivotTableManager;
                }

                var pvCache = VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook.PivotCaches().Create(Excel.PivotTableSourceType.External, null,
                                                                                                               Excel.PivotTableVersionList.PivotTableVersion12);

                pvCache.Connection = "OLEDB;" + manager.PivotTableAdomdConnection.ConnectionString;

                pvCache.MaintainConnection = true;

                pvCache.CommandText = manager.CubeDef.Name;
                pvCache.CommandType = Excel.CmdType.CmdCube;
                
                return pivotTableSheet.PivotTables.Add(pvCache,
                                                                                                    pivotTableSheet.GetRange(pivotTableCellCoordinate, "A1"),
                                                                                                    pivotTableName,
                                                                                                    null,
                                                                                                    Excel.PivotTableVersionList.PivotTableVersion12);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void OutputPivotTableInfo()
        {
            var pivotFieldCaptions = new List<Excel.CubeField>();
            for (int x = 0; x < _pivotTable.CubeFields.Count; x++)
            {
                var item = _pivotTable.CubeFields[x + 1];
                pivotFieldCaptions.Add(item);
            }

            var field = _pivotTable.CubeFields["[Ship Date].[Calendar Date]"];
            field.CreatePivotFields();
            var pivotFields = field.PivotFields;
            if (pivotFields.Count > 0)
            {
                foreach (Excel.PivotField pField in pivotFields)
                {
                    foreach (var item in (System.Array)pField.VisibleItemsList)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Looks up the cube field by name and sets its visible items. The level name is derived
        /// from the first value, and the original selection is replaced rather than added to. False
        /// when the field is missing or the change fails.
        /// </summary>
        public bool ChangeFieldVisibleItems(string cubeFieldName, string[] values, Excel.PivotFieldOrientation? orientation)
        {
            try
            {
                var field = _pivotTable.CubeFields[cubeFieldName];
                if (ChangeFieldVisibleItems(field, values, null, orientation))
                {
                    return true;
                }
            }
            catch (System.Exception)
            {

            }

            return false;
        }

        /// <summary>
        /// Adds to the existing filter selection instead of replacing it.
        /// </summary>
        public static bool AddToFieldVisibleItems(Excel.CubeField cubeField, string[] values, string levelName, Excel.PivotFieldOrientation? orientation)
        {
            return PivotTableManager.ChangeFieldVisibleItems(cubeField, values, levelName, orientation, true);
        }

        public static bool ChangeFieldVisibleItems(Excel.CubeField cubeField, string[] values, string levelName = null, Excel.PivotFieldOrientation? orientation = null)
        {
            return PivotTableManager.ChangeFieldVisibleItems(cubeField, values, levelName, orientation, false);
        }

        public static Excel.PivotField GetPivotFieldFromMemberName(Excel.PivotFields pivotFields, string memberName)
        {
            string levelName = Helper.GetLevelWithHierarchyName(memberName);
            return GetPivotFieldFromName(pivotFields, levelName);
        }

        /// <summary>
        /// Linear scan with exact, case-sensitive name match. Returns null when no field matches.
        /// </summary>
        public static Excel.PivotField GetPivotFieldFromName(Excel.PivotFields pivotFields, string pivotFieldName)
        {
            foreach (Excel.PivotField pField in pivotFields)
            {
                if (pField.Name == pivotFieldName)
                {
                    return pField;
                }
            }
            return null;
        }
    
        /// <summary>
        /// CreatePivotFields must run before PivotFields is populated. When no level name is given
        /// it is taken from the first value. A hidden cube field is moved to the requested
        /// orientation. Returns true once a pivot field is found, even when values is empty and
        /// nothing changes. Returns false with no pivot fields or on any exception.
        /// </summary>
        public static bool ChangeFieldVisibleItems(Excel.CubeField cubeField, string[] values, string levelName, Excel.PivotFieldOrientation? orientation, bool addField)
        {
            cubeField.CreatePivotFields();
            var pivotFields = cubeField.PivotFields;

            if (levelName == null && values.Length > 0)
            {
                levelName = Helper.GetLevelWithHierarchyName(values[0]);
            }

            try
            {
                if (pivotFields.Count > 0)
                {
                    var pivotField = PivotTableManager.GetPivotField(pivotFields, levelName);

                    if (cubeField.Orientation == Excel.PivotFieldOrientation.Hidden && orientation != null)
                    {
                        cubeField.Orientation = orientation.Value;
                    }

                    if (pivotField != null)
                    {                        
                        // This single-value branch runs only when no level name was given and none
                        // could be derived from the value.
                        if (values.Length == 1 && levelName == null)
                        {
                            if (addField)
                            {
                                string currentPageFilter = null;
                                try
                                {
                                    currentPageFilter = pivotField.CurrentPageName;
                                }
                                catch (System.Exception)
                                {
                                    
                                }

                                // if there is currently a page filter, we want to change it to be a multiselect page filter and add
                                // our values
                                if (!String.IsNullOrEmpty(currentPageFilter))
                                {
                                    // For example, a current page item B with values ["A"] becomes
                                    // the multi-select list ["A", "B"]. The pivot fields are
                                    // rebuilt after enabling multi-select so the list is set on a
                                    // fresh field object.
                                    PivotTableManager.SetupPageFilterForMultipleItems(cubeField, pivotField);

                                    // refresh the pivot field object after we have enabled multiselect page filters on it
                                    cubeField.CreatePivotFields();
                                    pivotField = PivotTableManager.GetPivotField(cubeField.PivotFields, levelName);

                                    // create a new string array to hold the existing items and the new ones we want to add
                                    var newValues = new string[values.Length + 1];
                                    for (var i = 0; i < values.Length; i++)
                                    {
                                        newValues[i] = values[i];
                                    }
                                    newValues[values.Length] = currentPageFilter;

                                    // add the items -- we re-add the old one because there is no way to ascertain the current page filter
                                    // if there are multiselect page filters enabled
                                    pivotField.VisibleItemsList = newValues;
                                }
                                else
                                {
                                    PivotTableManager.AddFieldToCurrentPageName(cubeField, pivotField, values);
                                }
                            }
                            else
                            {
                                PivotTableManager.AddFieldToCurrentPageName(cubeField, pivotField, values);
                            }
                        }
                        else if (values.Length > 0)
                        {
                            // With several values, or a known level, multi-select is enabled and
                            // the visible list is replaced by exactly the given values.
                            SetupPageFilterForMultipleItems(cubeField, pivotField);

                            cubeField.CreatePivotFields();
                            pivotField = PivotTableManager.GetPivotField(cubeField.PivotFields, levelName);
                            pivotField.VisibleItemsList = values;
                        }

                        return true;
                    }

                }
            }
            catch (System.Exception)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// An indexer lookup by level name. With no level name the indexer is given 1.
        /// </summary>
        private static Excel.PivotField GetPivotField(Excel.PivotFields pivotFields, string levelName)
        {
            Excel.PivotField pivotField;

            if (levelName != null)
            {
                pivotField = pivotFields[levelName];
            }
            else
            {
                pivotField = pivotFields[1];
            }
            return pivotField;
        }

        /// <summary>
        /// Turns on multiple page items on the cube field and item selection on the pivot field,
        /// and only writes the item selection when it is off.
        /// </summary>
        private static void SetupPageFilterForMultipleItems(Excel.CubeField cubeField, Excel.PivotField pivotField)
        {
            cubeField.EnableMultiplePageItems = true;
            if (!pivotField.EnableItemSelection)
            {
                pivotField.EnableItemSelection = true;
            }
        }

        /// <summary>
        /// Switches the field back to single-item page filtering and moves a hidden field into the
        /// page area. It then selects only the first value. If setting the page name throws a COM
        /// error, the visible items list is set to all the values instead.
        /// </summary>
        private static void AddFieldToCurrentPageName(Ixvatro.ReportInterface.CubeField cubeField, Ixvatro.ReportInterface.PivotField pivotField, string[] values)
        {
            if (cubeField.EnableMultiplePageItems)
            {
                cubeField.EnableMultiplePageItems = false;
            }

            if (!pivotField.EnableItemSelection)
            {
                pivotField.EnableItemSelection = true;
            }

            if (cubeField.Orientation == Excel.PivotFieldOrientation.Hidden)
            {
                cubeField.Orientation = Excel.PivotFieldOrientation.PageField;
            }
            try
            {
                pivotField.CurrentPageName = values[0];
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // Fixes the problem when cubeField is already on the page filter, then CurrentPageName throws an exception
                pivotField.VisibleItemsList = values;
            }
        }

        public bool AddField(string cubeFieldName)
        {
            try
            {
                // The hierarchy path selects the cube field. A name with no derivable path is used
                // as the field name itself.
                string desiredName = Helper.ConvertAmpToRealAmpersand(cubeFieldName);
                string hierarchyPath = Helper.GetHierarchyPath(desiredName);
                if (string.IsNullOrEmpty(hierarchyPath))
                {
                    hierarchyPath = desiredName;
                }
                var cubeField = _pivotTable.CubeFields[hierarchyPath];

                // A name containing "&" is added to the field's current filter selection rather
                // than replacing it.
                if (desiredName.Contains("&"))
                {
                    //Multiselect filter
                    AddToFieldVisibleItems(cubeField, new[] { desiredName }, null, null);
                }

                // Measures go to the data area. A plain hierarchy name with no "&" is left
                // unchanged, yet still returns true.
                if (cubeField.CubeFieldType == Excel.CubeFieldType.Measure)
                {
                    cubeField.Orientation = Excel.PivotFieldOrientation.DataField;
                }

                return true;
            }
            catch (System.Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Moves the named cube field to the given orientation. Returns false when the name is
        /// unknown or the move fails.
        /// </summary>
        public bool AddField(string cubeFieldName, Excel.PivotFieldOrientation orientation)
        {
            try
            {
                var cubeField = _pivotTable.CubeFields[cubeFieldName];

                cubeField.Orientation = orientation;

                return true;
            }
            catch (System.Exception)
            {

            }

            return false;
        }

        /// <summary>
        /// Keyed by measure name: adding a name already present and removing an absent one are both
        /// no-ops.
        /// </summary>
        public void AddMeasure(Ixvatro.Vivid.Model.MeasureCache measure)
        {
            if (!_measures.ContainsKey(measure.Name))
            {
                _measures.Add(measure.Name, measure);
            }
        }

        public void RemoveMeasure(Ixvatro.Vivid.Model.MeasureCache measure)
        {
            if (_measures.ContainsKey(measure.Name))
            {
                _measures.Remove(measure.Name);
            }
        }

        /// <summary>
        /// Reads two bytes from the drag payload. Byte 5 times 256 plus byte 4, plus one for the
        /// 1-based collection, gives the cube field index. For example, byte 4 = 2 and byte 5 = 1
        /// give 259. Payloads shorter than six bytes, or an index the collection rejects, give
        /// null.
        /// </summary>
        public Excel.CubeField LookupCubeFieldFromDropData(System.Windows.IDataObject data)
        {
            if (!data.GetDataPresent(ExcelPivotTableFieldListFormat))
            {
                return null;
            }

            var memoryStream = data.GetData(ExcelPivotTableFieldListFormat) as MemoryStream;
            var streamBytes = memoryStream.ToArray();
            if (streamBytes.Length < 6)
            {
                return null;
            }

            var indexLowByte = (int)memoryStream.ToArray()[4];
            var indexHighByte = (int)memoryStream.ToArray()[5];

            var cubeFields = _pivotTable.CubeFields;
            Excel.CubeField field = null;
            try
            {
                field = cubeFields[indexHighByte * 256 + indexLowByte + 1];
            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }

            return field;
        }

        #region Calculation Registration

        /// <summary>
        /// Expands a formula into its base measures. Any occurrence of "select" makes the formula
        /// count as a query and returns null. Each "[Measures].[Name]" reference (names cannot
        /// contain "]") is looked up by its full text. Measures with an expression, and
        /// calculations, are expanded recursively, and unknown names are reported and skipped. For
        /// example, "[Measures].[A]+[Measures].[A]" with A a base measure yields [A, A], since
        /// duplicates are not removed.
        /// </summary>
        internal List<MeasureCache> GetConstituentMeasures(string formula)
        {
            if (formula.IndexOf("select", StringComparison.OrdinalIgnoreCase) != -1) { return null; }

            var measures = new List<MeasureCache>();
            var regex = new Regex(@"\[Measures\]\.\[([^]]+)\]");
            MatchCollection matches = regex.Matches(formula);
            foreach (Match match in matches)
            {
                var measure = this.CubeCache.CubeCache.SymbolTable[typeof(MeasureCache), match.Value] as MeasureCache;
                if (measure == null)
                {
                    MessageBox.Show(String.Format(CultureInfo.CurrentCulture, "Couldn't find measure {0}", match));
                    continue;
                }

                if (measure.Expression != null)
                {
                    var submeasures = measure.GetConstituentMeasures();
                    measures.AddRange(submeasures);
                }
                else
                {
                    var calc = measure as Calculation;
                    if (calc != null)
                    {
                        var submeasures = calc.GetConstituentMeasures();
                        measures.AddRange(submeasures);
                    }
                    else
                    {
                        measures.Add(measure);
                    }
                }
            }
            return measures;
        }

        #endregion

        #region INotifyPropertyChanged Members



        /// <summary>
        /// Raised by the PivotTableExcel, Worksheet and CurrentLayout setters only when the
        /// assigned value differs.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local first means a handler removed on another thread
            // cannot turn null between the check and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// When disposing, releases the owned connection and cube cache view model if they were
        /// created. With disposing false nothing is released, since no unmanaged state is held
        /// here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_worksheet != null)
                {
                    _worksheet.PivotTableUpdate -= PivotTableManager_PivotTableUpdate;
                }

                if (_cubeConnection != null)
                {
                    _cubeConnection.Dispose();
                }

                if (_cubeCache != null)
                {
                    _cubeCache.Dispose();
                }
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Runs the managed cleanup and suppresses finalization, following the standard dispose
        /// pattern.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
