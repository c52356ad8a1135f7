/*
 * Hosts the add-in's session state and its Excel event handlers: licence checks, pivot-table
 * context-menu actions, comment creation, and workbook persistence. Static dictionaries keyed by
 * Workbook hold the comments and string mappings for each open workbook. They are filled from the
 * workbook's stored data on open or at start-up, and written back on save under the namespace keys
 * below. Workbook events first drop entries for closed workbooks, then load or replace the entry
 * for the workbook in question. Pivot events route through the ContextManager, whose current
 * context names the active pivot table that later actions use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using Ixvatro.Excel.ExcelDataStore;
using Ixvatro.ReportInterface;
using Ixvatro.Utility.LicenseKeys;
using Ixvatro.Utility.LicenseKeys.Ixvatro;
using Ixvatro.Vivid.Comments;
using Ixvatro.Vivid.Dialogs;
using Ixvatro.Vivid.InMemory;
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.PresentationEngine;
using Ixvatro.Vivid.Security;
using Ixvatro.Vivid.TaskQueue;
using Ixvatro.Vivid.Transformations;
using Ixvatro.Vivid.Transforms;
using Ixvatro.Vivid.Utility;
using Ixvatro.Vivid.VividAddIns;
using Ixvatro.Vivid.Visualizers.Configuration;
using Ixvatro.Windows.Controls.Dialogs;
using Application = Ixvatro.ReportInterface.Application;
using Range = Ixvatro.ReportInterface.Range;

namespace Ixvatro.Vivid
{
    /// <summary>
    /// Mixes instance state (panes, editors, context manager) with static state shared across the
    /// process (workbook dictionaries, display modes). Static methods reach instance members
    /// through VividGlobals.VividAddIn, so that instance must already be assigned before they run.
    /// </summary>
    public class VividAddIn : IDisposable
    {
        /// <summary>
        /// Pane and editor instances are created together in InitializeControlsForPanes and exposed
        /// read-only, so callers share one instance of each for the add-in's lifetime.
        /// </summary>
        private MdxQuery _mdxQuery;
        private Publish _publish;
        private Membership _membership;
        private PivotTableEditor _pivotTableEditor;
        private TaskQueuePane _taskQueue;
        private GeographicDataVisualizerEditor _dataMappingEditor;

        private CommandBars _commandBars;
        /// <summary>
        /// Tracks the current workbook context and pivot table. Most handlers read CurrentContext
        /// from it, and Dispose releases it.
        /// </summary>
        private ContextManager _contextManager;

        /// <summary>
        /// Static, so one worksheet reference is shared by every workbook and instance.
        /// </summary>
        public static Worksheet CommentaryWorksheet { get; set; }

        public Model.CubeCache CubeCache { get; set; }
        public Factory Factory { get; set; }
        public Application ApplicationInterface { get; set; }
        
        public GeographicDataVisualizerEditor DataMappingEditor
        {
            get
            {
                return _dataMappingEditor;
            }
        }

        public Ixvatro.Vivid.Dialogs.TaskQueuePane TaskQueue
        {
            get
            {
                return _taskQueue;
            }
        }

        public PivotTableEditor PivotTableEditor
        {
            get
            {
                return _pivotTableEditor;
            }
        }

        public MdxQuery MdxQuery
        {
            get
            {
                return _mdxQuery;
            }
        }

        public Publish Publish
        {
            get
            {
                return _publish;
            }
        }

        public Administration Administration { get; set; }

        public Membership Membership
        {
            get
            {
                return _membership;
            }
        }

        public ContextManager ContextManager
        {
            get
            {
                return _contextManager;
            }
        }

        public CommandBars CommandBars
        {
            get
            {
                return _commandBars;
            }
            // The equality check makes assigning the same instance again a no-op.
            set
            {
                if (value != _commandBars)
                {
                    _commandBars = value;
                }
            }
        }

        public TaskQueueManager TaskQueueManager { get; set; }

        public bool IsAdmin { get; set; }
        public bool IsSuperAnalyst { get; set; }

        /// <summary>
        /// Each key names a separate block of data stored inside the workbook. Save and load must
        /// use the same key, or stored data will not be found on the next open.
        /// </summary>
        public static string IxvatroNamespaceKey
        {
            get { return "urn:ixvatro.com"; }
        }

        public static string IxvatroCubeNamespaceKey
        {
            get { return "urn:cubecache.vari"; }
        }
        public static string IxvatroLayoutNamespaceKey
        {
            get { return "urn:layout.vari"; }
        }
        public static string IxvatroImplicitMeasuresNamespaceKey
        {
            get { return "urn:implicitMeasures.vari"; }
        }
        /// <summary>
        /// Key for the calculation-name mapping held in WorkbookContextCalculationMapping.
        /// </summary>
        public static string IxvatroCalculationNamespaceKey
        {
            get { return "urn:calculations.vari"; }
        }
        /// <summary>
        /// Key for the string mapping held in WorkbookContextIsHiddenMapping. It is loaded with the
        /// same routine as the calculation mapping.
        /// </summary>
        public static string IxvatroIsHiddenNamespaceKey
        {
            get { return "urn:inHidden.vari"; }
        }
        /// <summary>
        /// Key for the drillthrough mapping, whose values are sets of strings rather than single
        /// strings.
        /// </summary>
        public static string IxvatroDrillthroughMappingNamespaceKey
        {
            get { return "urn:drillthroughMapping.vari"; }
        }

        /// <summary>
        /// Key for map overlay settings. Each overlay is saved as its own object under this one
        /// key, so loading returns a list.
        /// </summary>
        public static string IxvatroGeographicVisualizerNamespaceKey
        {
            get { return "urn:geographicVisualizer.vari"; }
        }


        public ThreadedCommentView CommentsPane { get; set; }

        /// <summary>
        /// Backing field for a process-wide flag. The setter pushes the new value into every pivot
        /// table's cube cache.
        /// </summary>
        private static bool _hideDeletedItemsMode;
        public static bool HideDeletedItemsMode
        {
            get
            {
                return _hideDeletedItemsMode;
            }
            set
            {
                // Only a real change triggers the walk over all pivot table managers, so assigning
                // the current value again does no work.
                if (_hideDeletedItemsMode != value)
                {
                    _hideDeletedItemsMode = value;
                    UpdateHiddenStatusOnPtes(HideDeletedItemsMode);
                }
            }
        }

        public static bool StartupVideoShown { get; set; }

        /// <summary>
        /// One entry per open workbook, keyed by the Workbook object. Entries are added on open,
        /// new or start-up, and pruned by RemoveClosedWorkbooks. Indexers throw
        /// KeyNotFoundException for a workbook without an entry, which BeforeSave and
        /// WorkbookActivate rely on catching.
        /// </summary>
        public static Dictionary<Workbook, AllCommentRoots> WorkbookContext { get; set; }
        public static Dictionary<Workbook, Dictionary<string, string>> WorkbookContextCalculationMapping { get; set; }
        public static Dictionary<Workbook, Dictionary<string, string>> WorkbookContextIsHiddenMapping { get; set; }
        public static Dictionary<Workbook, Dictionary<string, HashSet<string>>> WorkbookContextDrillthroughMapping { get; set; }

        /// <summary>
        /// Starts the add-in over the host's application: the licence check comes first, and
        /// without an active licence nothing else starts and false is returned. Then the context
        /// manager (which needs the application interface) is created before the panes that take
        /// it, the commentary commit pane before the first background sync uses its dispatcher,
        /// and the ribbon is given the context manager. The application events are hooked to the
        /// add-in's handlers, the active workbook's stored parts are loaded, and the pivot table
        /// transformations, the permission checks and the extension add-ins are set up.
        /// </summary>
        /// <param name="applicationInterface">The host's application behind the report interface.</param>
        /// <param name="factory">The factory of the report interface's objects.</param>
        /// <returns>False when the licence refuses the start.</returns>
        public bool Startup(Application applicationInterface, Factory factory)
        {
            ApplicationInterface = applicationInterface;
            Factory = factory;

            if (!DisplayLicenseKeyDialog())
            {
                return false;
            }

            // The context manager's service connector starts the first background sync, which
            // ends on the commentary commit pane's dispatcher.
            WorksheetCommit = new CommentaryWorksheetCommit();
            _contextManager = new ContextManager();
            InitializeControlsForPanes();
            Globals.Ribbons.VividRibbon.ContextManager = _contextManager;

            ApplicationInterface.SheetBeforeDoubleClick += Application_SheetBeforeDoubleClick;
            ApplicationInterface.SheetBeforeRightClick += Application_SheetBeforeRightClick;
            ApplicationInterface.WorkbookPivotTableOpenConnection += Application_WorkbookPivotTableOpenConnection;
            ApplicationInterface.WorkbookActivate += Application_WorkbookActivate;
            ApplicationInterface.WorkbookBeforeSave += Application_WorkbookBeforeSave;
            ApplicationInterface.WorkbookOpen += Application_WorkbookOpen;
            ApplicationInterface.NewWorkbookEvent += Application_NewWorkbook;

            InitializeCustomXmlParts();
            InitializeContextMenus();
            InitailizeCapabilitiesManager();
            InitializeVividAddIns();

            // The getting-started video opens at start-up while the user's setting asks for it.
            Helper.StartupVideo("Getting Started", "Short video to help you get started using Vivid.", "Uncheck to stop running video at Excel startup.", new Uri("http://videos.example/vivid/GettingStartedVideo.mp4"));
            return true;
        }

        /// <summary>
        /// Returns true when the add-in may run. A registry-stored key is tried first. A non-empty
        /// default.key file is used when the registry key is missing or inactive. The licence
        /// dialog appears when the key is inactive, or for a trial at most once a day. The key then
        /// reports usage, and an inactive key leads to false, with the add-in disconnected if the
        /// key is marked disabled.
        /// </summary>
        private static bool DisplayLicenseKeyDialog()
        {
            LicenseKey licenseKey = null;
            string fileName = String.Format(CultureInfo.InvariantCulture, "{0}default.key", Helper.VividLocation);
            if (!File.Exists(fileName))
            {
                Uri uri = new Uri(fileName);
                fileName = uri.LocalPath;
            }

            try
            {
                // An ArgumentException here leaves licenseKey null, which the file fallback below
                // treats the same as an inactive key.
                try
                {
                    Stream resourceKeyStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Ixvatro.Vivid.CryptoProjectKey.txt");
                    licenseKey = new LicenseKey(resourceKeyStream, LicenseKeyStorageMode.Registry, @"HKCU\Software\Ixvatro\Vivid\@License");
                }
                catch (ArgumentException)
                {
                    // if an exception is thrown, do nothing, and resume normal operations
                }

                // The file key is consulted only when the file exists and has at least one byte,
                // and only when the registry did not give an active key.
                if (File.Exists(fileName) && File.ReadAllBytes(fileName).Length > 0)
                {
                    if ((licenseKey == null) || (licenseKey.IsLicenseActive == false))
                    {
                        Helper.LogMessage("Checking the defaultKey during licensing at " + fileName);

                        // A fresh resource stream is opened for the second key rather than reusing
                        // the one from the registry attempt.
                        Stream resourceKeyStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Ixvatro.Vivid.CryptoProjectKey.txt");
                        licenseKey = new LicenseKey(resourceKeyStream, LicenseKeyStorageMode.File, fileName);
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.LogMessage("In DisplayLicenseKeyDialog:\n" + Helper.ExceptionToMessage(ex));
            }

            IxvatroFeatureSet required = new IxvatroFeatureSet(new[] { IxvatroEdition.Vivid }, null, null, null);
            // For a trial key, the dialog reappears only after a full day has passed since it was
            // last shown. For example, if it was last shown at 09:00 UTC, it stays hidden until
            // after 09:00 UTC the next day. An inactive key always shows the dialog.
            if (!licenseKey.IsLicenseActive || ((licenseKey.IsTrialLicense && (Properties.Settings.Default.LicenseKeyDialogLastShown.AddDays(1) < DateTime.UtcNow))))
            {
                LicenseKeyDialog dialog = new LicenseKeyDialog(licenseKey, required)
                    {
                        AccountUri = "http://www.vendor.example/myaccount",
                        PurchaseUri = "http://www.vendor.example/store/checkout/cart/add?product=1&qty=1&options[1]=1",
                        ExtendTrialUri = "http://www.vendor.example/get-trial-key",
                        ImageUri = new Uri("pack://application:,,,/Vivid;component/images/Vivid/VividFullLogo.png"),
                        DisableText = "Disable Vivid",
                        ExitButtonText = "Dismiss",
                        ProductName = "Vivid"
                    };
                // The timestamp is saved before the modal dialog opens, so the one-day interval
                // counts from when the dialog was opened, not when it was closed.
                Properties.Settings.Default.LicenseKeyDialogLastShown = DateTime.UtcNow;
                Properties.Settings.Default.Save();
                dialog.ShowDialog();
            }

            // Runs after the dialog for every key that reaches this point, so it sees any
            // activation or change made there.
            licenseKey.PhoneHome("http://www.vendor.example/VividNotify.html");

            if (!licenseKey.IsLicenseActive)
            {
                // A key marked disabled also triggers the feedback form and disconnects the
                // add-in. Either way, start-up reports failure.
                if (licenseKey.IsDisabled)
                {
                    DisableVivid(licenseKey);
                }

                return false;
            }

            // Runs only for an active trial. With 6 days remaining and no feedback recorded, the
            // form appears. With 7 days, it does not. The flag is set so later checks skip the
            // form.
            if (licenseKey.IsTrialLicense && licenseKey.RemainingUsageDays < 7 && !Properties.Settings.Default.HasSubmittedFeedback)
            {
                GetFeedback(licenseKey);
                Properties.Settings.Default.HasSubmittedFeedback = true;
            }

            return true;
        }

        /// <summary>
        /// Modal form asking trial users for general feedback. The licence key text travels with
        /// the submission.
        /// </summary>
        private static void GetFeedback(LicenseKey licenseKey)
        {
            FeedbackForm feedbackForm = new FeedbackForm
                {
                    FeebackServiceUri = "http://www.vendor.example/index.php",
                    FeebackPageUri = "http://www.vendor.example/submit-feedback",
                    SourceProduct = "vivid",
                    ProductName = "Vivid",
                    TextBlurb = "In order to improve Vivid, we'd appreciate your feedback as to what you like and don't like about the product -- now that you've had some time to use it.",
                    LicenseKey = licenseKey.LicenseKeyText
                };
            feedbackForm.ShowDialog();
        }

        /// <summary>
        /// Shows a modal feedback form, then disconnects every COM add-in in the host application
        /// whose Description matches the product name, unloading it from Excel.
        /// </summary>
        private static void DisableVivid(LicenseKey licenseKey)
        {
            FeedbackForm feedbackForm = new FeedbackForm
                {
                    FeebackServiceUri = "http://www.vendor.example/index.php",
                    FeebackPageUri = "http://www.vendor.example/submit-feedback",
                    SourceProduct = "vivid",
                    ProductName = "Vivid",
                    TextBlurb = "In order to improve Vivid, we'd appreciate your feedback on why you've disabled it (feature set, price, performance, etc...).",
                    LicenseKey = licenseKey.LicenseKeyText
                };
            feedbackForm.ShowDialog();
            foreach (Microsoft.Office.Core.COMAddIn addin in Globals.ThisAddIn.Application.COMAddIns)
            {
                if (addin.Description == "Vivid")
                {
                    addin.Connect = false;
                }
            }
        }

        /// <summary>
        /// Availability predicate given to every transformation below, so each action is offered
        /// whatever the pivot table, field or item.
        /// </summary>
        public static bool AlwaysTrue(PivotTableManager notUsed, string notUsedA, string notUsedB)
        {
            return true;
        }

        /// <summary>
        /// Each registration pairs an action with a menu-item builder, the pivot cell location
        /// types where the item may appear, the menu type and a caption. For example, Isolate Cell
        /// and Drillthrough Detail appear only on value cells, while Cross Drill appears only on
        /// field and item cells.
        /// </summary>
        private static void InitializeContextMenus()
        {
            // swap dimension transformation (pivot)
            TransformationBase swapDims = new TransformationBase(SwapDimensions.DoSwapDimensions, AlwaysTrue);
            List<CellLocationType> swapDimsValidLocations = new List<CellLocationType> { CellLocationType.PivotCellValue, CellLocationType.PivotCellPivotItem, CellLocationType.PivotCellPivotField };
            TransformationsManager.RegisterTransformation(swapDims, SwapDimensions.CreateContextMenuItems, swapDimsValidLocations, ContextMenuType.PivotTable, "Vivid Swap Row/Column");

            // isolate row/column transformation
            TransformationBase isolateEntireRow = new TransformationBase(IsolateRowOrColumn.DoIsolateRowOrColumn, AlwaysTrue);
            List<CellLocationType> isolateEntireRowLocations = new List<CellLocationType> { CellLocationType.PivotCellPivotField, CellLocationType.PivotCellPivotItem };
            TransformationsManager.RegisterTransformation(isolateEntireRow, IsolateRowOrColumn.CreateContextMenuItems, isolateEntireRowLocations, ContextMenuType.PivotTable, "Vivid Isolate Row/Column");

            // isolate cell transformation
            TransformationBase isolateCell = new TransformationBase(IsolateCell.DoIsolateCell, AlwaysTrue);
            List<CellLocationType> isolateCellLocations = new List<CellLocationType> { CellLocationType.PivotCellValue };
            TransformationsManager.RegisterTransformation(isolateCell, IsolateCell.CreateContextMenuItems, isolateCellLocations, ContextMenuType.PivotTable, "Vivid Isolate Cell");

            // cross drill transformation
            TransformationBase crossDrill = new TransformationBase(CrossDrill.DoCrossDrill, AlwaysTrue);
            List<CellLocationType> crossDrillLocations = new List<CellLocationType> { CellLocationType.PivotCellPivotItem, CellLocationType.PivotCellPivotField };
            TransformationsManager.RegisterTransformation(crossDrill, CrossDrill.CreateCrossDrillMenuItems, crossDrillLocations, ContextMenuType.PivotTable, "Vivid Cross Drill");

            // clone pivot table transformation
            TransformationBase clonePivotTable = new TransformationBase(ClonePivotTable.DoClone, AlwaysTrue);
            List<CellLocationType> clonePivotTableLocations = new List<CellLocationType> { CellLocationType.PivotCellPivotItem, CellLocationType.PivotCellPivotField, CellLocationType.PivotCellValue };
            TransformationsManager.RegisterTransformation(clonePivotTable, ClonePivotTable.CreateContextMenuItems, clonePivotTableLocations, ContextMenuType.PivotTable, "Vivid Clone Pivot Table");

            // show hierarchy descendants transformation
            TransformationBase drillDownHierachy = new TransformationBase(SelectDescendants.DoSelectDescendants, AlwaysTrue);
            List<CellLocationType> drillDownHierachyLocations = new List<CellLocationType> { CellLocationType.PivotCellPivotItem, CellLocationType.PivotCellPivotField };
            TransformationsManager.RegisterTransformation(drillDownHierachy, SelectDescendants.CreateContextMenuItemsForSelectDescendants, drillDownHierachyLocations, ContextMenuType.PivotTable, "Vivid Hierarchy Descendants");

            // drill into transformation
            TransformationBase drillInto = new TransformationBase(DrillInto.DoDrillInto, AlwaysTrue);
            List<CellLocationType> drillIntoLocations = new List<CellLocationType> { CellLocationType.PivotCellPivotField, CellLocationType.PivotCellPivotItem };
            TransformationsManager.RegisterTransformation(drillInto, DrillInto.CreateContextMenuItems, drillIntoLocations, ContextMenuType.PivotTable, "Vivid DrillInto");

            // push to filter transformation
            TransformationBase pushToFilter = new TransformationBase((source, destination, caption, tag) => PushToFilter.DoPushToFilter(source, destination), AlwaysTrue);
            List<CellLocationType> pushToFilterLocations = new List<CellLocationType> { CellLocationType.PivotCellPivotField, CellLocationType.PivotCellPivotItem };
            TransformationsManager.RegisterTransformation(pushToFilter, PushToFilter.CreateContextMenuItems, pushToFilterLocations, ContextMenuType.PivotTable, "Vivid Push To Filter");

            // drillthrough detail transformation
            TransformationBase drillthroughDetail = new TransformationBase(Drillthrough.DoDrillthrough, AlwaysTrue);
            List<CellLocationType> drillthroughDetailLocations = new List<CellLocationType> { CellLocationType.PivotCellValue };
            TransformationsManager.RegisterTransformation(drillthroughDetail, Drillthrough.CreateContextMenuItemsForDrillthrough, drillthroughDetailLocations, ContextMenuType.PivotTable, "Vivid Drillthrough Detail");
        }

        /// <summary>
        /// Capabilities start on a separate single-threaded-apartment thread, which COM and WPF
        /// objects need. The thread is not joined, so this work runs alongside the rest of
        /// start-up.
        /// </summary>
        private static void InitailizeCapabilitiesManager()
        {
            Thread capabilitiesThread = new Thread(CapabilitiesManager.Initialize);
            capabilitiesThread.SetApartmentState(ApartmentState.STA);
            capabilitiesThread.Start();
        }

        private void Application_SheetBeforeDoubleClick(object sheet, Range target, ref bool cancel)
        {
            // The settings flag turns off all pivot-table handling, leaving Excel's own
            // double-click behaviour in place.
            if (Properties.Settings.Default.DisableVividPte)
            {
                return;
            }

            // Reading PivotCell throws when the target lies outside a pivot table, so the
            // exception serves as the test for whether this handler applies.
            try
            {
                object o = target.PivotCell;
            }
            catch (Exception)
            {
                return;
            }

            // The drillthrough acts on the context's current pivot table, not directly on the
            // clicked range. Setting cancel to its result suppresses Excel's default double-click
            // only when the drillthrough returns true.
            PivotTableManager pivotTableManager = ContextManager.CurrentContext.CurrentPivotTable;
            cancel = Drillthrough.DoDrillthrough(pivotTableManager, null, null, null);
        }

        /// <summary>
        /// Hides the field list and makes the opened OLAP pivot table current. It syncs the table's
        /// layout and loads its in-memory metadata. Non-OLAP caches are left alone. IsOpening stays
        /// true for the duration, and once it is set the finally block restores its earlier value
        /// whether the work succeeds or throws.
        /// </summary>
        private void Application_WorkbookPivotTableOpenConnection(Workbook workbook, PivotTable target)
        {
            bool oldIsOpeningValue = false;
            bool isOpeningSet = false;
            PivotCache cache;
            try
            {
                cache = target.PivotCache();
            }
            catch (Exception)
            {
                return;
            }
            try
            {
                if (Properties.Settings.Default.DisableVividPte || cache.IsOlap == false)
                {
                    return;
                }

                // The workbook's built-in pivot field list is turned off whenever an OLAP pivot
                // connection opens here.
                workbook.ShowPivotTableFieldList = false;

                ContextManager.CurrentContext = ContextManager.LookupOrDefault(workbook);
                oldIsOpeningValue = ContextManager.CurrentContext.IsOpening;
                ContextManager.CurrentContext.IsOpening = true;
                isOpeningSet = true;

                ContextManager.ChangeCurrentPivotTableWithPivotTable(workbook, target, true);

                if (ContextManager.CurrentContext.CurrentPivotTable != null)
                {
                    // Layout sync and metadata load run only when the context switch produced a
                    // current pivot table.
                    ContextManager.CurrentContext.CurrentPivotTable.CurrentLayout.Sync(target, PivotTableUpdatee.CubeCacheList);
                    ContextManager.CurrentContext.CurrentPivotTable.InMemoryMetadata = InMemoryMetadata.GetInMemoryTable(workbook, ContextManager.CurrentContext.CurrentPivotTable);
                }
            }
            catch (Exception e)
            {
                Helper.LogError(e);
            }
            finally
            {
                if (isOpeningSet)
                {
                    ContextManager.CurrentContext.IsOpening = oldIsOpeningValue;
                }
            }
        }

        /// <summary>
        /// Called on command-bar updates. The enabled state of the control looked up as saveButton
        /// decides whether the context manager enters or leaves edit mode. A missing control
        /// changes nothing.
        /// </summary>
        public void CommandBars_OnUpdate()
        {
            try
            {
                CommandBarButton saveButton = ApplicationInterface.CommandBars.FindControlButton(null, 2521, null, null);
                if (saveButton != null)
                {
                    if (!saveButton.Enabled)
                    {
                        // in edit mode
                        ContextManager.OnEnterEditMode();
                    }
                    else
                    {
                        ContextManager.OnExitEditMode();
                    }
                }
            }
            catch (Exception exc)
            {
                Helper.LogError(exc);
            }
        }

        /// <summary>
        /// Points the comments pane at the activated workbook and syncs the ribbon toggle with that
        /// workbook's global-view flag. A workbook with no context entry throws
        /// KeyNotFoundException, which is logged.
        /// </summary>
        private void Application_WorkbookActivate(Workbook workbook)
        {
           try
            {
                if (CommentsPane != null)
                {
                    CommentsPane.Workbook = workbook;
                }
                Globals.Ribbons.VividRibbon.CommentPaneToggleButton.Checked = WorkbookContext[workbook].IsGlobalView;
            }
            catch (Exception exc)
            {
                Helper.LogError(exc);
            }
        }

        /// <summary>
        /// Writes state into the workbook before Excel saves it, in this order: map overlays, open
        /// pivot tables, comments, calculation mapping, the IsHidden mapping, then drillthrough
        /// mapping. A workbook missing from any dictionary stops the sequence at that point, and
        /// steps already done stay written.
        /// </summary>
        private void Application_WorkbookBeforeSave(Workbook workbook, bool saveAsUI, ref bool cancel)
        {
            try
            {
                SaveGeographicVisualizerControls(workbook);
                ContextManager.SaveOpenPivotTables();
                ExcelDataStore.SaveObjectToExcelWorkbook(WorkbookContext[workbook], IxvatroNamespaceKey, workbook);
                ExcelDataStore.SaveObjectToExcelWorkbook(WorkbookContextCalculationMapping[workbook], IxvatroCalculationNamespaceKey, workbook);
                ExcelDataStore.SaveObjectToExcelWorkbook(WorkbookContextIsHiddenMapping[workbook], IxvatroIsHiddenNamespaceKey, workbook);
                ExcelDataStore.SaveObjectToExcelWorkbook(WorkbookContextDrillthroughMapping[workbook], IxvatroDrillthroughMappingNamespaceKey, workbook);
            }
            catch (KeyNotFoundException)
            {
                // Expected exception, do nothing.
            }
            catch (Exception e)
            {
                Helper.LogError(e);
            }
        }

        /// <summary>
        /// New workbooks start with the pivot editor and map buttons disabled. Closed workbooks are
        /// pruned before the new one gets an empty comment root. Adding an existing key throws, and
        /// the catch turns that into a no-op. The mappings are then seeded as on open.
        /// </summary>
        private void Application_NewWorkbook(Workbook workbook)
        {
            Globals.Ribbons.VividRibbon.PivotTableEditorToggle.Enabled = false;
            Globals.Ribbons.VividRibbon.AddGeoControlButton.Enabled = false;

            RemoveClosedWorkbooks();
            try
            {
                // Add the Workbook to the workbook context
                if (WorkbookContext != null)
                {
                    WorkbookContext.Add(workbook, new AllCommentRoots());
                }
                if (CommentsPane != null)
                {
                    CommentsPane.Workbook = workbook;
                }
            }
            catch (Exception)
            {
                // the workbook is already in the context dictionary.  no issue; just don't re-add
            }

            LoadCalculationMappingsFromWorkbook(workbook, IxvatroCalculationNamespaceKey, WorkbookContextCalculationMapping);
            LoadCalculationMappingsFromWorkbook(workbook, IxvatroIsHiddenNamespaceKey, WorkbookContextIsHiddenMapping);
            LoadDrillthroughMappingsFromWorkbook(workbook, IxvatroDrillthroughMappingNamespaceKey, WorkbookContextDrillthroughMapping);
        }


        /// <summary>
        /// Rebuilds the static comment menu items and the pivot table transformation items on every
        /// right click, before the context menu opens.
        /// </summary>
        private void Application_SheetBeforeRightClick(Worksheet sheet, Range target, ref bool cancel)
        {
            CreateStaticContextMenus();
            TransformationsManager.CreateContextMenus(target);
        }

        /// <summary>
        /// Creates every pane and editor. Publish, Membership and the map editor receive
        /// _contextManager as it stands now, so it must already be assigned. The task queue manager
        /// is created before the pane that wraps it.
        /// </summary>
        private void InitializeControlsForPanes()
        {
            _mdxQuery = new MdxQuery();
            _publish = new Publish(_contextManager);
            _membership = new Membership(_contextManager);
            _pivotTableEditor = new PivotTableEditor();
            TaskQueueManager = new TaskQueueManager(0);
            _taskQueue = new TaskQueuePane(TaskQueueManager);
            _dataMappingEditor = new GeographicDataVisualizerEditor(_contextManager);

            // Initializes the VividAddIn class with a CommentsPane class in the CommentsPane property
            CommentsPane = new ThreadedCommentView(VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook) {Workbook = ApplicationInterface.ActiveWorkbook};
        }

        /// <summary>
        /// Makes sure each per-workbook dictionary has an entry for the active workbook, then loads
        /// that workbook's stored data. When the active workbook lacks an entry, the first three
        /// dictionaries are replaced by new ones seeded with it. The drillthrough dictionary is
        /// created only if it is null. With no active workbook, nothing is loaded.
        /// </summary>
        private void InitializeCustomXmlParts()
        {
            if (!IsWorkbookAlreadyInWorkbookContext(ApplicationInterface.ActiveWorkbook))
            {
                WorkbookContext = new Dictionary<Workbook, AllCommentRoots>();
                if (ApplicationInterface.ActiveWorkbook != null)
                {
                    WorkbookContext.Add(ApplicationInterface.ActiveWorkbook, new AllCommentRoots());
                }
            }
            if (!IsWorkbookAlreadyInCalculationMapping(ApplicationInterface.ActiveWorkbook))
            {
                WorkbookContextCalculationMapping = new Dictionary<Workbook, Dictionary<string, string>>();
                if (ApplicationInterface.ActiveWorkbook != null)
                {
                    WorkbookContextCalculationMapping.Add(VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook, new Dictionary<string, string>());
                }
            }
            if (!IsWorkbookAlreadyInIsHiddenMapping(ApplicationInterface.ActiveWorkbook))
            {
                WorkbookContextIsHiddenMapping = new Dictionary<Workbook, Dictionary<string, string>>();
                if (ApplicationInterface.ActiveWorkbook != null)
                {
                    WorkbookContextIsHiddenMapping.Add(VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook, new Dictionary<string, string>());
                }
            }
            if (!IsWorkbookAlreadyInDrillthroughMapping(ApplicationInterface.ActiveWorkbook))
            {
                if (WorkbookContextDrillthroughMapping == null)
                {
                    WorkbookContextDrillthroughMapping = new Dictionary<Workbook, Dictionary<string, HashSet<string>>>();
                }
                if (ApplicationInterface.ActiveWorkbook != null)
                {
                    WorkbookContextDrillthroughMapping.Add(VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook, new Dictionary<string, HashSet<string>>());
                }
            }

            // Loading replaces the seeded empty entries with data stored in the workbook, when
            // such data exists.
            if (ApplicationInterface.ActiveWorkbook != null)
            {
                LoadCommentsFromWorkbook(ApplicationInterface.ActiveWorkbook);
                LoadCalculationMappingsFromWorkbook(VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook, IxvatroCalculationNamespaceKey, WorkbookContextCalculationMapping);
                LoadCalculationMappingsFromWorkbook(VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook, IxvatroIsHiddenNamespaceKey, WorkbookContextIsHiddenMapping);
                LoadDrillthroughMappingsFromWorkbook(ApplicationInterface.ActiveWorkbook, IxvatroDrillthroughMappingNamespaceKey, WorkbookContextDrillthroughMapping);
            }
        }

        /// <summary>
        /// Finds the types in this assembly whose namespace is exactly "Ixvatro.Vivid.VividAddIns" and that
        /// implement an interface whose full name matches. Each one is created through its
        /// parameterless constructor and initialised. Only the count is returned, and an exception
        /// from construction or initialisation propagates to the caller.
        /// </summary>
        private static int InitializeVividAddIns()
        {
            List<IVividAddIn> vividAddIns = new List<IVividAddIn>();

            foreach (var type in Assembly.GetExecutingAssembly().GetTypes())
            {
                if (type.Namespace == "Ixvatro.Vivid.VividAddIns")
                {
                    if (type.FindInterfaces(((typeObj, criteriaObj) => typeObj.ToString() == criteriaObj.ToString()), "Ixvatro.Vivid.VividAddIns.IVividAddIn").Length > 0)
                    {
                        IVividAddIn newInstance = (IVividAddIn)Activator.CreateInstance(type);
                        newInstance.AddInInitialize();
                        vividAddIns.Add(newInstance);
                    }
                }
            }

            return vividAddIns.Count;
        }

        /// <summary>
        /// Records each map overlay's position, sheet and viewport, then saves all of them together
        /// under the geographic key, one object each. Controls that are not WPF hosts, or not maps
        /// with a configuration, are skipped.
        /// </summary>
        private static void SaveGeographicVisualizerControls(Workbook workbook)
        {
            List<object> persistentConfigurations = new List<object>();
            foreach (Worksheet sheet in workbook.Worksheets)
            {
                Worksheet vstoSheet = sheet.GetVstoObject(Globals.Factory);
                foreach (object control in vstoSheet.Controls)
                {
                    WpfHostControl hostControl = control as WpfHostControl;
                    if (hostControl == null)
                    {
                        continue;
                    }

                    GeographicDataVisualizerOverlay map = hostControl.WpfChild as GeographicDataVisualizerOverlay;
                    if (map == null || map.VisualizerConfigurationManager == null)
                    {
                        continue;
                    }

                    // Position and viewport are refreshed only when the host has an Excel OLE
                    // object. Otherwise the configuration is saved with its previous values.
                    if (hostControl.ExcelOleObject != null)
                    {
                        double left = hostControl.ExcelOleObject.Left;
                        double top = hostControl.ExcelOleObject.Top;
                        double width = hostControl.ExcelOleObject.Width;
                        double height = hostControl.ExcelOleObject.Height;
                        map.VisualizerConfigurationManager.ExcelControlPosition = new Rect(left, top, width, height);
                        map.VisualizerConfigurationManager.ExcelWorksheetName = sheet.Name;
                        map.VisualizerConfigurationManager.MapViewport = map.GetMapViewport();
                    }

                    PersistentVisualizerConfiguration persistentConfiguration = PersistentVisualizerConfiguration.FromVisualizerConfiguration(map.VisualizerConfigurationManager);
                    persistentConfigurations.Add(persistentConfiguration);
                }
            }

            ExcelDataStore.SaveObjectsToExcelWorkbook(persistentConfigurations, IxvatroGeographicVisualizerNamespaceKey, ((Ixvatro.Excel.ExcelReportInterface.Workbook)workbook).ExcelWorkbook);
        }

        /// <summary>
        /// Reading Name on a closed workbook throws, which marks that entry stale. Removal happens
        /// in a second loop because changing a Dictionary while enumerating it throws
        /// InvalidOperationException. CleanUp runs on each stale comment root before it is removed.
        /// </summary>
        private static void RemoveClosedWorkbooks()
        {
            List<Workbook> workbooksToRemove = new List<Workbook>();
            foreach (KeyValuePair<Workbook, AllCommentRoots> kvp in WorkbookContext)
            {
                try
                {
                    string test = kvp.Key.Name;
                }
                catch (Exception)
                {
                    workbooksToRemove.Add(kvp.Key);
                }
            }

            foreach (Workbook toRemove in workbooksToRemove)
            {
                WorkbookContext[toRemove].CleanUp();
                WorkbookContext.Remove(toRemove);
                if (WorkbookContextCalculationMapping != null)
                {
                    WorkbookContextCalculationMapping.Remove(toRemove);
                }
                if (WorkbookContextIsHiddenMapping != null)
                {
                    WorkbookContextIsHiddenMapping.Remove(toRemove);
                }
                if (WorkbookContextDrillthroughMapping != null)
                {
                    WorkbookContextDrillthroughMapping.Remove(toRemove);
                }
            }
        }

        private void Application_WorkbookOpen(Workbook workbook)
        {
            // If the workbook is solver.xlam, quit this operation, because it is unneeded and gets in the way of other tasks.
            if (workbook.Name == "solver.xlam" && workbook.Codename == "ThisWorkbook")
            {
                return;
            }

            Globals.Ribbons.VividRibbon.PivotTableEditorToggle.Enabled = false;
            Globals.Ribbons.VividRibbon.AddGeoControlButton.Enabled = false;

            // Pruning first keeps stale workbook objects out of the dictionaries. Each loader then
            // replaces or creates this workbook's entry.
            RemoveClosedWorkbooks();
            LoadCommentsFromWorkbook(workbook);
            LoadCalculationMappingsFromWorkbook(workbook, IxvatroCalculationNamespaceKey, WorkbookContextCalculationMapping);
            LoadCalculationMappingsFromWorkbook(workbook, IxvatroIsHiddenNamespaceKey, WorkbookContextIsHiddenMapping);
            LoadDrillthroughMappingsFromWorkbook(workbook, IxvatroDrillthroughMappingNamespaceKey, WorkbookContextDrillthroughMapping);

            LoadGeographicVisualizerControls(workbook);
        }

        /// <summary>
        /// Rebuilds map overlays from the configurations stored in the workbook. An overlay whose
        /// configuration converts to null is skipped. Each one is placed at its saved rectangle.
        /// </summary>
        private void LoadGeographicVisualizerControls(Workbook workbook)
        {
            List<object> persistedVisualizers = ExcelDataStore.LoadObjectsFromExcelWorkbook(workbook, IxvatroGeographicVisualizerNamespaceKey);
            foreach (object persistedVisualizerObj in persistedVisualizers)
            {
                PersistentVisualizerConfiguration persistedVisualizer = persistedVisualizerObj as PersistentVisualizerConfiguration;
                VisualizerConfiguration visualizer = persistedVisualizer.ToVisualizerConfiguration(_contextManager, workbook);
                if (visualizer != null)
                {
                    Rect controlPos = visualizer.ExcelControlPosition;
                    AddNewGeoVis(workbook, visualizer, controlPos.Left, controlPos.Top, controlPos.Width, controlPos.Height);
                }
            }
        }

        /// <summary>
        /// Adds a mapping for the active workbook, replacing any existing value. For example, if
        /// name X maps to A and this is called with X and B, X then maps to B. A workbook with no
        /// entry throws KeyNotFoundException.
        /// </summary>
        public static void AddCalculationToMappingList(string nameWithBraces, string fullPathName)
        {
            // get the calc name mapping dictionary
            Workbook currentWorkbook = VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook;
            Dictionary<string, string> calcNameMappingsForWorkbook = WorkbookContextCalculationMapping[currentWorkbook];
            string oldValue;
            if (calcNameMappingsForWorkbook.TryGetValue(nameWithBraces, out oldValue))
            {
                calcNameMappingsForWorkbook.Remove(nameWithBraces);
            }
            calcNameMappingsForWorkbook.Add(nameWithBraces, fullPathName);
        }

        /// <summary>
        /// Stored data replaces the workbook's entry. Otherwise an empty dictionary is set. The
        /// indexer assignment works whether or not the key already exists.
        /// </summary>
        private static void LoadDrillthroughMappingsFromWorkbook(Workbook workbook, string namespaceKey, Dictionary<Workbook, Dictionary<string, HashSet<string>>> workbookContext)
        {
            // Try to read the dictionaries from the Workbook
            Dictionary<string, HashSet<string>> drillthroughMappings = ExcelDataStore.LoadFirstObjectFromExcelWorkbook(workbook, namespaceKey) as Dictionary<string, HashSet<string>>;
            if (drillthroughMappings != null)
            {
                // There was data in the workbook, attach it
                workbookContext[workbook] = drillthroughMappings;
            }
            else
            {
                // There is no data inside the workbook so set an empty mapping
                if (workbookContext != null)
                {
                    workbookContext[workbook] = new Dictionary<string, HashSet<string>>();
                }
            }
        }

        /// <summary>
        /// Shared by the calculation and IsHidden mappings. Each dictionary and namespace key pair
        /// reads its own stored block.
        /// </summary>
        private static void LoadCalculationMappingsFromWorkbook(Workbook workbook, string namespaceKey, Dictionary<Workbook, Dictionary<string, string>> workbookContext)
        {
            // Try to read the dictionaries from the Workbook
            Dictionary<string, string> calculationMappings = ExcelDataStore.LoadFirstObjectFromExcelWorkbook(workbook, namespaceKey) as Dictionary<string, string>;
            if (calculationMappings != null)
            {
                // There was data in the workbook, attach it
                workbookContext[workbook] = calculationMappings;
            }
            else
            {
                // There is no data inside the workbook so set an empty mapping
                if (workbookContext != null)
                {
                    workbookContext[workbook] = new Dictionary<string, string>();
                }
            }
        }

        /// <summary>
        /// A null dictionary counts as "not present", so these checks are safe to call before the
        /// dictionaries exist.
        /// </summary>
        public static bool IsWorkbookAlreadyInDrillthroughMapping(Workbook workbook)
        {
            if (WorkbookContextDrillthroughMapping == null)
            {
                return false;
            }

            Dictionary<string, HashSet<string>> t;
            return WorkbookContextDrillthroughMapping.TryGetValue(workbook, out t);
        }

        public static bool IsWorkbookAlreadyInIsHiddenMapping(Workbook workbook)
        {
            if (WorkbookContextIsHiddenMapping == null)
            {
                return false;
            }

            Dictionary<string, string> t;
            return WorkbookContextIsHiddenMapping.TryGetValue(workbook, out t);
        }

        public static bool IsWorkbookAlreadyInCalculationMapping(Workbook workbook)
        {
            if (WorkbookContextCalculationMapping == null)
            {
                return false;
            }

            Dictionary<string, string> t;
            return WorkbookContextCalculationMapping.TryGetValue(workbook, out t);
        }

        public static bool IsWorkbookAlreadyInWorkbookContext(Workbook workbook)
        {
            if (WorkbookContext == null)
            {
                return false;
            }

            AllCommentRoots t;
            return WorkbookContext.TryGetValue(workbook, out t);
        }

        /// <summary>
        /// Stored comments replace the workbook's entry, and their glyphs are rebuilt once they are
        /// attached. With nothing stored, an empty root replaces the entry. Only loaded comments
        /// have their global-view flag reset to false.
        /// </summary>
        private void LoadCommentsFromWorkbook(Workbook workbook)
        {
            AllCommentRoots allComments = ExcelDataStore.LoadFirstObjectFromExcelWorkbook(workbook, IxvatroNamespaceKey) as AllCommentRoots;
            if (allComments != null)
            {
                // Remove before Add replaces an existing entry, since Add alone would throw on a
                // duplicate key.
                WorkbookContext.Remove(workbook);
                WorkbookContext.Add(workbook, allComments);
                allComments.RepopulateGlyphs();
            }
            else if (WorkbookContext != null && workbook != null)
            {
                WorkbookContext.Remove(workbook);
                WorkbookContext.Add(workbook, new AllCommentRoots());
            }

            if (CommentsPane != null)
            {
                CommentsPane.Workbook = workbook;
            }
            if (allComments != null)
            {
                allComments.IsGlobalView = false;
            }
        }

        /// <summary>
        /// Registers the comment item twice, once for every context menu and once for pivot table
        /// menus, both wired to CbarMenuItemClick. Failures are shown to the user rather than
        /// thrown.
        /// </summary>
        private void CreateStaticContextMenus()
        {
            try
            {
                ButtonClickedEventHandler eventHandler = CbarMenuItemClick;
                ContextMenuItem commentItemAll = new ContextMenuItem("Add Vivid Comment", "Add Vivid Comment", "Cell", eventHandler);
                ContextMenuManager.CreateDynamicContextMenu(ContextMenuType.All, commentItemAll);
                ContextMenuItem commentItemPt = new ContextMenuItem("Add Vivid Comment PT", "Add Vivid Comment", "Cell", eventHandler);
                ContextMenuManager.CreateDynamicContextMenu(ContextMenuType.PivotTable, commentItemPt);
            }
            catch (Exception exc)
            {
                System.Windows.Forms.MessageBox.Show("Problem during startup of Vivid:\r\n" + exc.Message + "\r\n" + exc.StackTrace, "Vivid");
            }
        }

        void CbarMenuItemClick(CommandBarButton ctrl, ref bool cancelDefault)
        {
            AddNewComment(ContextManager);
        }

        /// <summary>
        /// Static, so it reaches the pivot table managers through the global add-in instance. It
        /// returns early when the context manager or its manager map is not there yet. Managers
        /// without a cube cache are skipped.
        /// </summary>
        public static void UpdateHiddenStatusOnPtes(bool hideDeletedItemsMode)
        {
            if (VividGlobals.VividAddIn.ContextManager == null || VividGlobals.VividAddIn.ContextManager.PivotTableManagers == null)
            {
                return;
            }
            foreach (PivotTableManager pivotTableManager in VividGlobals.VividAddIn.ContextManager.PivotTableManagers.Values)
            {
                if (pivotTableManager.CubeCache != null)
                {
                    pivotTableManager.CubeCache.InHiddenMode = hideDeletedItemsMode;
                }
            }
        }

        /// <summary>
        /// Opens the comment editor for the current selection. IsCommentActive is set first, so a
        /// second call returns at once. The asset is chosen in order: the current pivot table when
        /// one is active, else the active chart, else the selected range. An existing comment on
        /// the same asset is passed to the editor for reuse.
        /// </summary>
        public static void AddNewComment(ContextManager contextManager)
        {
            if (contextManager.IsCommentActive)
            {
                // this is highly unlikely given the checks in the caller
                // but why not check.
                return;
            }

            contextManager.IsCommentActive = true;

            Chart chart = null;
            Range range = null;
            ChartArea chartArea = null;

            // The range selection is read only when there is an active cell. The chart and range
            // branches below take the worksheet from this range; a chart sheet has no active cell,
            // so its chart asset gets no worksheet.
            if (VividGlobals.VividAddIn.ApplicationInterface.ActiveCell != null)
            {
                range = VividGlobals.VividAddIn.ApplicationInterface.RangeSelection;
            }

            Chart activechart = VividGlobals.VividAddIn.ApplicationInterface.ActiveChart;
            if (activechart != null)
            {
                chart = activechart;
                chartArea = chart.ChartArea;
            }

            Asset asset;
            if (contextManager.IsPivotTableActive)
            {
                asset = new PivotTableAsset(contextManager.CurrentContext.CurrentPivotTable.PivotTableName, range) {Worksheet = VividGlobals.VividAddIn.ApplicationInterface.ActiveSheet};
                asset.WorksheetName = asset.Worksheet.Name;
            }
            else if (chartArea != null)
            {
                asset = range == null ? new ChartAsset(chart) : new ChartAsset(chart) {Worksheet = range.Worksheet, WorksheetName = range.Worksheet.Name};
            }
            else
            {
                asset = new CellRangeAsset(range) {Worksheet = range.Worksheet, WorksheetName = range.Worksheet.Name};
            }

            Comments.Comments comment = null;
            AllCommentRoots roots;
            // A workbook without an entry leaves comment null, so the editor starts a new comment.
            if (WorkbookContext.TryGetValue(VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook, out roots))
            {
                comment = roots.GetCommentWithAsset(asset);
            }

            WpfHost host = new WpfHost("vividCommentWindow", "Vivid Comment", new CommentEditBox(contextManager, asset, comment), false, 0.8);
            CommentEditBox box = host.HostUserControl.WpfChild as CommentEditBox;
            // The editor gets a reference to its hosting form, which is then shown as a child of
            // the Excel window.
            if (box != null)
            {
                box.OwnerForm = host;
            }

            Helper.ShowFormAsExcelChild(host);
        }

        /// <summary>
        /// Wraps a map overlay in a WPF host control. The control is added at the given rectangle
        /// on the worksheet named in the configuration, only when that lookup returns a sheet.
        /// </summary>
        public void AddNewGeoVis(Workbook workbook, VisualizerConfiguration visualizerConfigurationManager, double left, double top, double width, double height)
        {
            GeographicDataVisualizerOverlay wpfControl = new GeographicDataVisualizerOverlay(visualizerConfigurationManager);
            wpfControl.SetMapViewport(visualizerConfigurationManager.MapViewport);
            WpfHostControl vstoControl = new WpfHostControl(wpfControl, true, _contextManager);

            Worksheet dataWorksheet = workbook.Worksheets[visualizerConfigurationManager.ExcelWorksheetName];
            if (dataWorksheet != null)
            {
                vstoControl.AddToExcelContainer(dataWorksheet, left, top, width, height);
            }
        }

        /// <summary>
        /// Both flags become false unless a current context with a service connector exists. The
        /// connector then decides each flag separately.
        /// </summary>
        public void SetIsAdmin()
        {
            IsAdmin = _contextManager.CurrentContext != null && _contextManager.CurrentContext.ServiceConnector != null && _contextManager.CurrentContext.ServiceConnector.IsAdmin();
            IsSuperAnalyst = _contextManager.CurrentContext != null && _contextManager.CurrentContext.ServiceConnector != null && _contextManager.CurrentContext.ServiceConnector.IsSuperAnalyst();
        }

        public CommentaryWorksheetCommit WorksheetCommit { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Managed cleanup runs only when disposing is true. The only resource released here is the
        /// context manager.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_contextManager != null)
                {
                    _contextManager.Dispose();
                }
            }
        }
    }
}
