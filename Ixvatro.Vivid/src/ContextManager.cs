/*
 * Tracks one ContextItem per open workbook and follows which OLAP pivot table holds the active
 * cell, turning the pivot table editor and its ribbon toggle on or off to match. Host events for
 * sheet activation, selection change, workbook activation, workbook opening and pivot table
 * updates each make the affected workbook's context current through LookupOrDefault. They then
 * resolve the pivot table under the active cell to a cached PivotTableManager keyed by workbook
 * and "sheet!name". When the resolved pivot table differs, the editor's view model is swapped;
 * when it is the same, host-side changes are synced back into its layout. SaveOpenPivotTables
 * writes each manager's cube XML, layout, MDX, connection string and implicit measures into its
 * workbook, and OpenReportById deserializes a stored report into a workbook and binds it to a
 * context.
 */
namespace Ixvatro.Vivid
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;
    using System.Xml.Linq;
    using Ixvatro.ReportInterface;
    using Ixvatro.Vivid.DataContracts;
    using Ixvatro.Vivid.Model;
    using Ixvatro.Vivid.Properties;
    using Ixvatro.Vivid.ViewModel;
    using Action = System.Action;
    using Range = Ixvatro.ReportInterface.Range;
    using Worksheet = Ixvatro.ReportInterface.Worksheet;
    using WorkbookIdentifier = System.Collections.Generic.KeyValuePair<Ixvatro.ReportInterface.Workbook, string>;

    /// <summary>
    ///     Keeps track of all the "tabs" open in the client, so that the functions in this class can
    ///     be generalized. May not be necessary.
    /// </summary>
    public class ContextManager : INotifyPropertyChanged, IDisposable
    {
        #region Fields

        /// <summary>
        /// Backing field for IsCommentActive; it starts false in the constructor.
        /// </summary>
        private bool _isCommentActive;
        /// <summary>
        /// One context per workbook, created on first lookup by LookupOrDefault or
        /// BindReportToWorkbook, so repeated lookups for a workbook return the same instance.
        /// </summary>
        private readonly Dictionary<Workbook, ContextItem> _contextByWorkbook;
        private ContextItem _currentContext;
        /// <summary>
        /// Shared by every ContextItem this class creates, and released in Dispose(bool).
        /// </summary>
        private readonly ServiceConnector _defaultServiceConnector;
        private WpfHostControl _lastActivatedWpfHostControl;
        /// <summary>
        /// True while ApplicationSheetSelectionChange runs; SyncToChangedPivotTable reads it and
        /// skips the reverse layout sync when the pivot table was reached through a selection
        /// change.
        /// </summary>
        private bool _isInSelectionChanged;

        #endregion // Fields

        #region Public Properties

        /// <summary>
        /// Raises PropertyChanged only when a different control is assigned.
        /// </summary>
        public WpfHostControl LastActivatedWpfHostControl
        {
            get { return _lastActivatedWpfHostControl; }
            set
            {
                if (_lastActivatedWpfHostControl != value)
                {
                    _lastActivatedWpfHostControl = value;
                    OnPropertyChanged("LastActivatedWpfHostControl");
                }
            }
        }

        /// <summary>
        /// Only assigning a different ContextItem raises CurrentContextChanged; assigning the same
        /// one raises nothing.
        /// </summary>
        public ContextItem CurrentContext
        {
            get { return _currentContext; }
            set
            {
                if (_currentContext != value)
                {
                    _currentContext = value;
                    OnCurrentContextChanged();
                }
            }
        }

        #endregion Public Properties

        #region Implement INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The delegate is copied to a local so that a handler removed between the null check
            // and the call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Poller properties and methods

        /// <summary>
        /// Created and started by the constructor.
        /// </summary>
        public AsyncPoller AsyncPoller { get; set; }
        #endregion

        #region Services

        /// <summary>
        ///     Enables and disables commenting across the add-in so that commenting can be disabled while
        ///     another modal dialog, such as the Manage Domains dialog, is open.
        /// </summary>
        public bool IsCommentActive
        {
            get
            {
                return _isCommentActive;
            }
            set
            {
                if (_isCommentActive != value)
                {
                    _isCommentActive = value;
                    OnPropertyChanged("IsCommentActive");
                }
            }
        }

        /// <summary>
        /// Indicates if service access was denied so there is no need to attempt to connect to the report repository or other services
        /// </summary>
        public bool IsCommentPermissioned { get; set; }

        #endregion // Services

        #region Pivot Table Properties

        public bool IsPivotTableActive
        {
            get { return _currentContext != null && _currentContext.IsPivotTableActive; }
        }

        public ServiceConnector DefaultServiceConnector
        {
            get { return _defaultServiceConnector; }
        }

        public PivotTableManager CurrentPivotTableManager { get; set; }

        /// <summary>
        /// Keys are the workbook plus "sheet!pivotTableName". Several keys can map to the same
        /// manager when GetPivotTableManager matches a pivot table through Same.
        /// </summary>
        public Dictionary<KeyValuePair<Workbook, String>, PivotTableManager> PivotTableManagers { get; private set; }

        /// <summary>
        /// This class takes the write lock when GetPivotTableManager constructs a new manager.
        /// </summary>
        public ReaderWriterLockSlim PivotTableManagersLock { get; set; }
        #endregion // Pivot Table Properties

        #region Events

        public event EventHandler CurrentContextChanged;
        public event EventHandler CurrentPivotTableChanged;

        public event EventHandler EnterEditMode;
        public event EventHandler ExitEditMode;

        public void OnEnterEditMode()
        {
            if (EnterEditMode != null)
            {
                EnterEditMode(this, new EventArgs());
            }
        }

        public void OnExitEditMode()
        {
            if (ExitEditMode != null)
            {
                ExitEditMode(this, new EventArgs());
            }
        }

        protected void OnCurrentContextChanged()
        {
            if (CurrentContextChanged != null)
            {
                CurrentContextChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Swaps the editor's view model before notifying subscribers, so handlers of
        /// CurrentPivotTableChanged find the editor already bound to the new pivot table.
        /// </summary>
        public void OnCurrentPivotTableChanged()
        {
            ChangePivotTableInPivotTableEditor();

            if (CurrentPivotTableChanged != null)
            {
                CurrentPivotTableChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Binds the editor to the current pivot table's cube cache and builds the cache and view
        /// model on first use. Nothing happens when the editor is disabled in settings or when
        /// there is no current context. A current pivot table without a layout leaves the editor's
        /// view model as it was, and no current pivot table clears it.
        /// </summary>
        public void ChangePivotTableInPivotTableEditor()
        {
            if (Settings.Default.DisableVividPte)
            {
                return;
            }

            if (CurrentContext == null)
            {
                return;
            }

            if (CurrentContext.CurrentPivotTable != null && CurrentContext.CurrentPivotTable.CurrentLayout != null)
            {
                if (CurrentContext.CurrentPivotTable.CubeCache == null)
                {
                    CurrentContext.CurrentPivotTable.InitializeCubeCacheAndViewModel();
                }

                VividGlobals.VividAddIn.PivotTableEditor.ViewModel = CurrentContext.CurrentPivotTable.CubeCache;
            }

            if (CurrentContext.CurrentPivotTable == null)
            {
                VividGlobals.VividAddIn.PivotTableEditor.ViewModel = null;
            }
        }

        #endregion // Events

        #region Constructor

        /// <summary>
        /// Setting CurrentContext here raises CurrentContextChanged before any outside subscriber
        /// can have attached.
        /// </summary>
        public ContextManager()
        {
            // The lock and the manager dictionary are created before any host event is subscribed,
            // because the handlers can reach GetPivotTableManager.
            PivotTableManagersLock = new ReaderWriterLockSlim();
            PivotTableManagers = new Dictionary<KeyValuePair<Workbook, string>, PivotTableManager>();

            _contextByWorkbook = new Dictionary<Workbook, ContextItem>();
            VividGlobals.VividAddIn.ApplicationInterface.SheetActivate += ApplicationSheetActivate;
            VividGlobals.VividAddIn.ApplicationInterface.SheetSelectionChange +=
                ApplicationSheetSelectionChange;
            VividGlobals.VividAddIn.ApplicationInterface.WorkbookActivate += ApplicationWorkbookActivate;
            VividGlobals.VividAddIn.ApplicationInterface.WorkbookBeforeClose += ApplicationWorkbookBeforeClose;
            VividGlobals.VividAddIn.ApplicationInterface.SheetPivotTableUpdate += ApplicationSheetPivotTableUpdate;
            VividGlobals.VividAddIn.ApplicationInterface.WorkbookOpen += ApplicationWorkbookOpen;

            _defaultServiceConnector = new ServiceConnector();
            
            // Commenting starts inactive, but service access is assumed to be permitted.
            IsCommentActive = false;
            IsCommentPermissioned = true;
            // When no workbook is active, LookupOrDefault returns null and CurrentContext stays
            // null.
            CurrentContext = LookupOrDefault(VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook);

            // Runs CheckConnectionStrings and CheckIfNewChartAdded through AsyncPoller, which
            // receives 3500 as its second argument and is started at once.
            var pollingMethods = new List<PollingMethod>() { new PollingMethod(PollingMethods.CheckConnectionStrings), new PollingMethod(PollingMethods.CheckIfNewChartAdded) };
            AsyncPoller = new AsyncPoller(pollingMethods, 3500);
            AsyncPoller.Start();

        }
        #endregion

        /// <summary>
        /// Attaches the report to the workbook's context, makes that context current and then
        /// re-resolves the pivot table at the active cell. A context created here gets only the
        /// shared connector and the report, not a Workbook, unlike one made by LookupOrDefault.
        /// </summary>
        public void BindReportToWorkbook(Report report, Workbook workbook)
        {
            if (!_contextByWorkbook.ContainsKey(workbook))
            {
                var contextItem = new ContextItem { ServiceConnector = _defaultServiceConnector };
                _contextByWorkbook.Add(workbook, contextItem);
            }
            _contextByWorkbook[workbook].Report = report;

            // The setter raises CurrentContextChanged only on a real change, so the event is
            // raised again below to notify subscribers even when this context was already current.
            if (_contextByWorkbook[workbook] != CurrentContext)
            {
                CurrentContext = _contextByWorkbook[workbook];
            }

            // Determine what pivot table is focused since this is a new tab or report
            OnCurrentContextChanged();
            // Uses the default isPivotTableDefinitelyDifferent of false, so the editor is rebound
            // only if the context reports a different pivot table.
            ChangePivotTableWithRange(
                workbook,
                VividGlobals.VividAddIn.ApplicationInterface.ActiveCell);
        }

        /// <summary>
        /// Returns null for a null workbook. Otherwise it returns the existing context, or creates
        /// one with the shared connector, a new empty Report and the workbook itself.
        /// </summary>
        public ContextItem LookupOrDefault(Workbook workbook)
        {
            if (workbook == null)
            {
                return null;
            }

            if (!_contextByWorkbook.ContainsKey(workbook))
            {
                var contextItem = new ContextItem { ServiceConnector = _defaultServiceConnector, Report = new Report(), Workbook = workbook };
                _contextByWorkbook.Add(workbook, contextItem);
            }

            return _contextByWorkbook[workbook];
        }

        /// <summary>
        /// Only worksheets and charts are resolved to their parent workbook; any other object, or
        /// null, yields null.
        /// </summary>
        private static Ixvatro.ReportInterface.Workbook GetWorkbookFromSheetObject(object sheet)
        {
            var worksheet = sheet as Worksheet;
            var chart = sheet as Chart;
            object sheetParent = null;
            if (worksheet != null)
            {
                sheetParent = worksheet.Parent;
            }
            else if (chart != null)
            {
                sheetParent = chart.Parent;
            }

            return sheetParent as Workbook;
        }

        /// <summary>
        ///     Determines the proper context based on the given range and changes the currently focused
        ///     pivot table if necessary.
        /// </summary>
        /// <param name="sheet">The sheet that contains the given range.</param>
        /// <param name="targetRange">
        ///     The range that may be part of a pivot table.
        /// </param>
        internal void ChangePivotTableWithRange(object sheet, Range targetRange)
        {
            // A sheet that does not resolve to a workbook makes the final overload do nothing.
            ChangePivotTableWithRange(GetWorkbookFromSheetObject(sheet), targetRange);
        }

        internal void ChangePivotTableWithRange(Workbook workbook, Range targetRange)
        {
            ChangePivotTableWithRange(workbook, targetRange, false);
        }

        /// <summary>
        /// Every exception from reading the range or switching pivot tables is swallowed, so the
        /// host event handlers that call this never see one.
        /// </summary>
        internal void ChangePivotTableWithRange(Workbook workbook, Range targetRange, bool isPivotTableDefinitelyDifferent)
        {
            try
            {

                if (workbook != null)
                {
                    var pivotTableInstance = GetPivotTableFromRange(targetRange);
                    ChangeCurrentPivotTableWithPivotTable(workbook, pivotTableInstance, isPivotTableDefinitelyDifferent);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Hides the editor and disables its ribbon toggle; it touches only ribbon state, so it
        /// needs no instance.
        /// </summary>
        internal static void TurnOffPte()
        {
            Globals.Ribbons.VividRibbon.PivotTableEditorVisibility = false;
            Globals.Ribbons.VividRibbon.PivotTableEditorToggle.Enabled = false;
        }

        /// <summary>
        /// Decides whether the editor applies to the given host pivot table and records its manager
        /// in the workbook's context. With no pivot table, the editor is turned off first but the
        /// method carries on, so the context's current pivot table can still be cleared. A non-OLAP
        /// pivot table returns before the context is touched.
        /// </summary>
        internal void ChangeCurrentPivotTableWithPivotTable(Workbook workbook, PivotTable pivotTableInstance, bool isPivotTableDefinitelyDifferent)
        {
            try
            {
                if (pivotTableInstance == null)
                {
                    TurnOffPte();
                }
                if (pivotTableInstance != null && !pivotTableInstance.PivotCache().IsOlap)
                {
                    return;
                }
                if (workbook != null)
                {
                    // For a null instance this keeps the current manager while
                    // PivotTableLayout.InSync is true and yields null otherwise; the result also
                    // becomes CurrentPivotTableManager.
                    var pivotTableManager = GetPivotTableManagerFromPivotTable(pivotTableInstance);
                    // Falls back to the host's own field list and turns the editor off when the
                    // manager is not OLAP, when the editor is disabled in settings, or when a
                    // connection failed before any cube cache was built.
                    if ((pivotTableManager != null && !pivotTableManager.IsOlap) ||
                        (Settings.Default.DisableVividPte || (pivotTableManager != null && pivotTableManager.CubeCache == null && pivotTableManager.FailedConnection)))
                    {
                        workbook.ShowPivotTableFieldList = true;
                        TurnOffPte();
                        return;
                    }

                    // The editor is shown only when there is a manager and ExplicitPteVisibility
                    // is set, but the toggle is enabled whenever there is a manager.
                    Globals.Ribbons.VividRibbon.PivotTableEditorVisibility = ((pivotTableManager != null) && Settings.Default.ExplicitPteVisibility);
                    Globals.Ribbons.VividRibbon.PivotTableEditorToggle.Enabled = (pivotTableManager != null);

                    var contextItem = LookupOrDefault(workbook);
                    // isPivotTableDefinitelyDifferent forces a switch even when the context sees
                    // the same manager; workbook activation and workbook opening pass true.
                    var isDifferentPivotTable = contextItem.IsDifferentPivotTable(pivotTableManager);
                    isDifferentPivotTable = isDifferentPivotTable || isPivotTableDefinitelyDifferent;
                    contextItem.CurrentPivotTable = pivotTableManager;
                    // While LoadingMetadata is set, only the context's current pivot table is
                    // recorded, and sync, notifications and the field-count check are skipped.
                    if (pivotTableManager != null && VividGlobals.GlobalProperties.LoadingMetadata)
                    {
                        return;
                    }

                    SyncToChangedPivotTable(pivotTableInstance, pivotTableManager, isDifferentPivotTable);

                    if (pivotTableManager != null && pivotTableManager.CubeCache != null)
                    {
                        // When the host's cube field count no longer matches the stored count, for
                        // example 10 stored and 11 now, calculated items are repopulated and 11 is
                        // stored. This is skipped while the manager itself is changing the
                        // underlying pivot table.
                        if (!pivotTableManager.ChangingUnderlyingPivotTable && pivotTableManager.CubeCache.CubeFieldsCount != pivotTableManager.PivotTableExcel.CubeFields.Count)
                        {
                            pivotTableManager.CubeCache.CubeCache.PopulateCalculatedItems();
                            pivotTableManager.CubeCache.CubeFieldsCount = pivotTableManager.PivotTableExcel.CubeFields.Count;
                        }

                        // Dimensions and measures are re-notified on every pass, even when nothing
                        // was repopulated.
                        pivotTableManager.CubeCache.ChangeNotifyDimensions();
                        pivotTableManager.CubeCache.ChangeNotifyMeasures();

                        VividGlobals.GlobalProperties.LoadingMetadata = false;

                        // PowerPivotCleanse is enabled only for Vertipaq cube caches.
                        Globals.Ribbons.VividRibbon.PowerPivotCleanse.Enabled = pivotTableManager.CubeCache.IsVertipaq;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A different pivot table on the active sheet raises the pivot table change, which rebinds
        /// the editor, and skips the sync. Otherwise host changes are copied back into the layout,
        /// unless a layout push is in progress (InSync), the layout disables full reverse sync or
        /// is in a partial sync, or the call came from a selection change.
        /// </summary>
        private void SyncToChangedPivotTable(PivotTable pivotTableInstance, PivotTableManager pivotTableManager, bool isDifferentPivotTable)
        {
            if (isDifferentPivotTable && pivotTableInstance != null && pivotTableInstance.Parent.Name == VividGlobals.VividAddIn.ApplicationInterface.ActiveSheet.Name)
            {
                OnCurrentPivotTableChanged();
                return;
            }
            // Sync changes to the pivot table in excel back to the layout
            if (!PresentationEngine.PivotTableLayout.InSync && pivotTableManager != null && pivotTableManager.CurrentLayout != null && !pivotTableManager.CurrentLayout.DisableFullReverseSync && !pivotTableManager.CurrentLayout.InPartialSync() && !_isInSelectionChanged)
            {
                pivotTableManager.CurrentLayout.Sync(pivotTableInstance, PresentationEngine.PivotTableUpdatee.CubeCacheList);
            }
        }


        /// <summary>
        /// Removing and adding are meant to be paired, because calling AddSheetActiveHandler twice
        /// subscribes the handler twice.
        /// </summary>
        public void RemoveSheetActiveHandler()
        {
            VividGlobals.VividAddIn.ApplicationInterface.SheetActivate -= ApplicationSheetActivate;
        }

        public void AddSheetActiveHandler()
        {
            VividGlobals.VividAddIn.ApplicationInterface.SheetActivate += ApplicationSheetActivate;
        }

        /// <summary>
        /// Each host event first makes the affected workbook's context current, then resolves the
        /// pivot table at the active cell unless the editor is disabled in settings.
        /// </summary>
        private void ApplicationSheetActivate(object worksheet)
        {
            CurrentContext = LookupOrDefault(GetWorkbookFromSheetObject(worksheet));

            if (!Settings.Default.DisableVividPte)
            {
                ChangePivotTableWithRange(worksheet, VividGlobals.VividAddIn.ApplicationInterface.ActiveCell);
            }
        }

        private void ApplicationSheetSelectionChange(Worksheet worksheet, Range targetRange)
        {
            // The previous value is saved and restored rather than reset to false, so a nested
            // selection change cannot clear the flag for an outer one.
            var old = _isInSelectionChanged;
            _isInSelectionChanged = true;
            try
            {
                CurrentContext = LookupOrDefault(GetWorkbookFromSheetObject(worksheet));

                if (!Settings.Default.DisableVividPte)
                {
                    ChangePivotTableWithRange(
                        worksheet,
                        VividGlobals.VividAddIn.ApplicationInterface.ActiveCell);
                }
            }
            finally
            {
                _isInSelectionChanged = old;
            }
        }

        /// <summary>
        /// Passes true so that the editor is rebound even when this workbook's context already
        /// points at the same manager.
        /// </summary>
        private void ApplicationWorkbookActivate(Workbook workbook)
        {
            CurrentContext = LookupOrDefault(workbook);

            if (!Settings.Default.DisableVividPte)
            {
                ChangePivotTableWithRange(workbook, VividGlobals.VividAddIn.ApplicationInterface.ActiveCell, true);
            }
        }

        /// <summary>
        /// IsOpening is true only while the pivot table is resolved. The finally block looks the
        /// context up again, because CurrentContext may have been reassigned during resolution, and
        /// clears the flag even if resolution throws.
        /// </summary>
        private void ApplicationWorkbookOpen(Workbook workbook)
        {
            try
            {
                CurrentContext = LookupOrDefault(workbook);
                CurrentContext.IsOpening = true;

                if (!Settings.Default.DisableVividPte)
                {
                    ChangePivotTableWithRange(workbook, VividGlobals.VividAddIn.ApplicationInterface.ActiveCell, true);
                }
            }
            finally 
            {
                CurrentContext = LookupOrDefault(workbook);
                CurrentContext.IsOpening = false;
            }
        }

        private void ApplicationWorkbookBeforeClose(Workbook workbook, ref bool cancel)
        {
        }

        /// <summary>
        /// Non-OLAP updates are ignored. After the updated pivot table is resolved, if reading the
        /// active cell's PivotTable throws, item 1 of the table range including page fields is
        /// selected; any failure there is swallowed.
        /// </summary>
        private void ApplicationSheetPivotTableUpdate(Worksheet worksheet, PivotTable target)
        {
            if (!target.PivotCache().IsOlap)
            {
                return;
            }

            if (!Settings.Default.DisableVividPte)
            {
                var workbook = GetWorkbookFromSheetObject(worksheet);
                CurrentContext = LookupOrDefault(workbook);

                ChangeCurrentPivotTableWithPivotTable(workbook, target, false);
            }

            try
            {
                try
                {
                    var temp = VividGlobals.VividAddIn.ApplicationInterface.ActiveCell.PivotTable;
                }
                catch (Exception)
                {
                    target.TableRangeWithPageFields.Item(1).Select();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        ///     An abstracted and extended version of PivotTableManagers.TryGetValue that
        ///     checks for PivotTableManagers across all workbooks.
        /// </summary>
        /// <remarks>
        ///     Note that if a PivotTableManager is copied from another sheet, this is effectively stealing
        ///     the parent sheet's PivotTableManager for the duration of the copy.
        /// </remarks>
        /// <param name="currentPivotTable">A PivotTable.</param>
        /// <returns>A PivotTableManager.</returns>
        public PivotTableManager GetPivotTableManagerFromPivotTable(PivotTable currentPivotTable)
        {
            // Also stores the result as CurrentPivotTableManager, so a null lookup result clears
            // it.
            CurrentPivotTableManager = GetPivotTableManager(currentPivotTable);
            return CurrentPivotTableManager;
        }

        /// <summary>
        /// Gets a pivot table from a range
        /// </summary>
        /// <param name="selectedRange">The range that may be part of a pivot table</param>
        /// <returns>The PivotTable that the given range is in (null if outside).</returns>
        public static PivotTable GetPivotTableFromRange(Range selectedRange)
        {
            // Any exception while reading PivotTable is treated as the range lying outside every
            // pivot table.
            PivotTable pivotTableInstance = null;
            if (selectedRange != null)
            {
                try
                {
                    pivotTableInstance = selectedRange.PivotTable;
                }
                catch (Exception)
                {
                }
            }
            return pivotTableInstance;
        }

        /// <summary>
        /// Including the sheet in the key gives same-named pivot tables on different sheets
        /// separate managers, for example Sheet1!PivotTable1 and Sheet2!PivotTable1. For an unknown
        /// key, an existing manager whose host pivot table is Same as this one is reused under the
        /// new key. Only when none matches is a new manager constructed.
        /// </summary>
        internal PivotTableManager GetPivotTableManager(PivotTable pivotTable)
        {
            if (pivotTable == null)
            {
                // Returns the current manager only while PivotTableLayout.InSync is true;
                // otherwise it returns null.
                return PresentationEngine.PivotTableLayout.InSync ? CurrentPivotTableManager : null;
            }

            var parentSheet = pivotTable.Parent;
            var parentWorkbook = parentSheet.Parent as Workbook;
            var pivotTableName = pivotTable.Name;
            var sheetName = parentSheet.Name;
            // This allows for copied pivot tables to exist that are different but have the same 
            // connection string as the original pivot table.
            var pivotTableIdentifier = sheetName + "!" + pivotTableName;
            var workbookIdentifier = new KeyValuePair<Workbook, string>(parentWorkbook, pivotTableIdentifier);
            if (!PivotTableManagers.ContainsKey(workbookIdentifier))
            {

                bool found = false;
                foreach (PivotTableManager ptm in PivotTableManagers.Values)
                {
                    if (pivotTable.Same(ptm.PivotTableExcel))
                    {
                        found = true;
                        PivotTableManagers.Add(workbookIdentifier, ptm);
                        break;
                    }
                }
                if (!found)
                {
                    PivotTableManagersLock.EnterWriteLock();
                    try
                    {
                        PivotTableManagers.Add(workbookIdentifier, new PivotTableManager(pivotTable));
                    }
                    finally
                    {
                        PivotTableManagersLock.ExitWriteLock();
                    }
                }
            }
            return PivotTableManagers[workbookIdentifier];
        }

        /// <summary>
        /// Returns the manager for the first worksheet, in workbook order, whose PivotTable(name)
        /// is non-null, or null when no worksheet has it.
        /// </summary>
        public PivotTableManager GetPivotTableManager(Workbook workbook, string pivotTableName)
        {
            foreach (Worksheet sheet in workbook.Worksheets)
            {
                var pivotTable = sheet.PivotTable(pivotTableName);
                if (pivotTable != null)
                {
                    return GetPivotTableManager(pivotTable);
                }
            }
            return null;
        }

        public PivotTableManager GetPivotTableManager(Workbook workbook, string pivotTableName, Worksheet sheet)
        {
            // This allows for copied pivot tables to exist that are different but have the same 
            // connection string as the original pivot table.
            var sheetName = sheet.Name;
            var pivotTableIdentifier = sheetName + "!" + pivotTableName;
            var workbookIdentifier = new KeyValuePair<Workbook, string>(workbook, pivotTableIdentifier);
            // The dictionary indexer throws KeyNotFoundException when no manager was created for
            // this key.
            var manager = PivotTableManagers[workbookIdentifier];

            // Blocks the caller until the manager's load thread finishes, so the returned manager
            // has completed loading.
            if (manager.LoadThread != null)
                manager.LoadThread.Join();

            return manager;
        }

        /// <summary>
        /// For each manager with a built cube cache, saves the cube XML under the cube namespace
        /// key plus "sheet!name", then the implicit measures for Vertipaq caches, then the layout.
        /// A COMException from the cube save skips the other two saves for that manager.
        /// </summary>
        public void SaveOpenPivotTables()
        {
            foreach (var cache in PivotTableManagers)
            {
                var cubeCache = cache.Value.CubeCache;
                if (cubeCache == null || cache.Value.CubeCache.CubeCache == null)
                {
                    continue;
                }
                var xml = cubeCache.CubeCache.EmitAllXml();
           
                try
                {
                    Ixvatro.Excel.ExcelDataStore.ExcelDataStore.SaveStringToExcelWorkbook(
                        xml,
                        VividAddIn.IxvatroCubeNamespaceKey + cache.Value.Worksheet.Name + "!" +
                        cache.Value.PivotTableExcel.Name
                        , cache.Value.Workbook
                        );
                }
                catch (COMException )
                {
                    continue;
                }

                if (cache.Value.CubeCache != null && cache.Value.CubeCache.IsVertipaq)
                {
                    SaveImplicitMeasureInformation(cache.Value, cubeCache);
                }
                SerializeLayout(cache.Value);
            }
        }

        /// <summary>
        /// Appends the pivot table's MDX, or an empty string if it cannot be read, and the OLE DB
        /// connection string in CDATA sections after the layout XML. The result is keyed by the
        /// layout namespace, the sheet name and the pivot table's Tag rather than its name. A
        /// SystemException while building or saving is swallowed.
        /// </summary>
        private static void SerializeLayout(PivotTableManager pivotTableManager)
        {
            var currentTableLayout = new TableLayout(pivotTableManager);

            var xml = currentTableLayout.EmitAllXml();
            try
            {
                string mdx;
                try
                {
                    mdx = pivotTableManager.PivotTableExcel.Mdx;
                }
                catch (Exception)
                {
                    mdx = string.Empty;
                }
                xml = xml + "<Mdx><![CDATA[" + mdx + "]]></Mdx>";
                xml = xml + "<ConnectionString><![CDATA[" + pivotTableManager.PivotTableExcel.PivotCache().WorkbookConnection.OleDBConnection.Connection + "]]></ConnectionString>";
                Ixvatro.Excel.ExcelDataStore.ExcelDataStore.SaveStringToExcelWorkbook(
                    xml,
                    VividAddIn.IxvatroLayoutNamespaceKey + "!" + pivotTableManager.Worksheet.Name + "!" + pivotTableManager.PivotTableExcel.Tag
                    , pivotTableManager.Workbook
                    );
            }
            catch (System.SystemException)
            {
            }
        }

        /// <summary>
        /// Builds one PivotTable element carrying the manager's Tag, with an ImplicitMeasure
        /// element (Column, Table, Summarization, Measure) for each implicit measure in the
        /// overlay; measures outside the overlay are skipped. Any exception is swallowed.
        /// </summary>
        private static void SaveImplicitMeasureInformation(PivotTableManager pivotTableManager, CubeCacheViewModel cubeCache)
        {
            try
            {
                var doc = new XDocument();
                var pivotTableTag = new XElement("PivotTable", new XAttribute("tag", pivotTableManager.Tag));

                var measures = cubeCache.GetImplicitMeasureDictionary();

                foreach (var mc in measures.Values)
                {
                    if (!mc.IsInOverlay)
                    {
                        continue;
                    }
                    // Table stays empty when the symbol table has no DimensionItemCache for the
                    // item; otherwise it becomes the owning DimensionCache's NonUniqueName.
                    var tableName = string.Empty;

                    var implicitDimensionItem = mc.AssociatedImplicitDimensionItem;
                    var hierarchyName = Utility.Helper.GetHierarchyName(implicitDimensionItem);

                    var summarizationString = mc.ImplicitMeasureSummarizationType.ToString();

                    var dimensionItemCache = cubeCache.CubeCache.SymbolTable[typeof(DimensionItemCache), implicitDimensionItem]
                        as DimensionItemCache;
                    if (dimensionItemCache != null)
                    {
                        var dimensionCache = dimensionItemCache.FirstParent<DimensionCache>();
                        tableName = dimensionCache.NonUniqueName;
                    }

                    var column = new XElement("Column", hierarchyName);
                    var table = new XElement("Table", tableName);
                    var summarization = new XElement("Summarization", summarizationString);
                    var measure = new XElement("Measure", mc.Name);

                    var implicitMeasure = new XElement("ImplicitMeasure", column, table, summarization, measure);
                    pivotTableTag.Add(implicitMeasure);
                }

                doc.Add(pivotTableTag);

                Ixvatro.Excel.ExcelDataStore.ExcelDataStore.SaveStringToExcelWorkbook(
                    doc.ToString(SaveOptions.None),
                    VividAddIn.IxvatroImplicitMeasuresNamespaceKey + "!" + pivotTableManager.Tag,
                    pivotTableManager.Workbook
                    );
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Does nothing while the connector is not connected. A report without a serialization, or
        /// any exception, shows a message. A serialization that deserializes to a null workbook is
        /// dropped without a message.
        /// </summary>
        public void OpenReportById(Int32 id)
        {
            try
            {
                if (!DefaultServiceConnector.Connected)
                {
                    return;
                }

                Report report = DefaultServiceConnector.GetFullReport(id);
                if (report != null && report.Serialization != null)
                {
                    report.IsLoadedFromServer = true;

                    Workbook workbook = SerialCube.Deserialize(report.Serialization);
                    if (workbook != null)
                    {
                        BindReportToWorkbook(report, workbook);
                    }
                }
                else
                {
                    MessageBox.Show("Could not load report.");
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Could not load report.");
            }
        }

        /// <summary>
        /// With disposing false, nothing is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                VividGlobals.VividAddIn.ApplicationInterface.SheetActivate -= ApplicationSheetActivate;
                VividGlobals.VividAddIn.ApplicationInterface.SheetSelectionChange -=
                    ApplicationSheetSelectionChange;
                VividGlobals.VividAddIn.ApplicationInterface.WorkbookActivate -= ApplicationWorkbookActivate;
                VividGlobals.VividAddIn.ApplicationInterface.WorkbookBeforeClose -= ApplicationWorkbookBeforeClose;
                VividGlobals.VividAddIn.ApplicationInterface.SheetPivotTableUpdate -= ApplicationSheetPivotTableUpdate;
                VividGlobals.VividAddIn.ApplicationInterface.WorkbookOpen -= ApplicationWorkbookOpen;
                if (AsyncPoller != null)
                {
                    AsyncPoller.Stop();
                }
            }
            if (disposing && _defaultServiceConnector != null)
            {
                _defaultServiceConnector.Dispose();
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
