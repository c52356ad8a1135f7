/*
 * Holds every ribbon command as a static PermissionedCommand, all created once in the static
 * constructor from pairs of private execute and can-execute methods. The execute methods work on
 * the add-in's global state: they open WPF windows as children of Excel, set pane visibility flags
 * on the ribbon, open reports, show help or hand work to the current pivot table's cube cache.
 * Most can-execute methods return true at once. The few that matter build a CapabilitiesAsset
 * describing the current report, sheet, pivot table or cell, ask CapabilitiesManager for
 * permission and store any denial reason in the command's WhyNot. Those commands also get a
 * disable-enable method that sets the matching ribbon button.
 */
using System;
using Ixvatro.Vivid.DataContracts;
using Ixvatro.Vivid.Dialogs;
using Ixvatro.Vivid.Properties;
using Ixvatro.Vivid.Security;
using Ixvatro.Vivid.Utility;
using Ixvatro.Windows.Controls.Dialogs;
using Microsoft.Office.Tools.Ribbon;
using Action=System.Action;

namespace Ixvatro.Vivid
{
    /// <summary>
    /// Static container class for commands exposed by Vivid Ribbon controls.
    /// </summary>
    public static class VividRibbonCommands
    {
        #region Public Command Objects

        /// <summary>
        /// Each command property is assigned once in the static constructor; the private setter
        /// keeps code outside this class from replacing it.
        /// </summary>
        public static PermissionedCommand<object> ReconnectToServiceCommand { get; private set; }
        public static PermissionedCommand<object> LaunchUserConfigCommand { get; private set; }
        public static PermissionedCommand<object> ServerReportsWindowCommand { get; private set; }
        public static PermissionedCommand<object> LoadReportQuickBrowseCommand { get; private set; }
        // A separate toggle command is needed for every ribbon button to allow proper checkboxes and such.
        public static PermissionedCommand<Nullable<bool>> PublishPaneToggleCommand { get; private set; }
        /// <summary>
        /// The bool? argument carries the requested checked state; a null argument makes the
        /// execute method do nothing.
        /// </summary>
        public static PermissionedCommand<Nullable<bool>> DataMappingEditorPaneToggleCommand { get; private set; }
        public static PermissionedCommand<Nullable<bool>> MdxQueryPaneToggleCommand { get; private set; }
        public static PermissionedCommand<Nullable<bool>> PivotTableEditorPaneToggleCommand { get; private set; }
        public static PermissionedCommand<Nullable<bool>> AdministrationPaneToggleCommand { get; private set; }
        public static PermissionedCommand<Nullable<bool>> MembershipPaneToggleCommand { get; private set; }
        public static PermissionedCommand<Nullable<bool>> CommentPaneToggleCommand { get; private set; }
        public static PermissionedCommand<Nullable<bool>> TaskQueuePaneToggleCommand { get; private set; }
        public static PermissionedCommand<Nullable<bool>> PteRestoreToggleCommand { get; private set; }
        /// <summary>
        /// Receives the object asking for help, or null, in which case the general help window is
        /// shown.
        /// </summary>
        public static PermissionedCommand<IContextSensitiveHelpProvider> HelpCommand { get; private set; }
        public static PermissionedCommand<object> AddCommentCommand { get; private set; }
        public static PermissionedCommand<object> AboutVividCommand { get; private set; }
        public static PermissionedCommand<object> AddGeoVizCommand { get; private set; }
        public static PermissionedCommand<object> EditItemCommand { get; private set; }
        public static PermissionedCommand<object> RefreshPivotTableCommand { get; private set; }

        #endregion

        #region Static Constructor

        /// <summary>
        /// The static constructor runs before any member of this class is first used, so all
        /// commands exist by the time the ribbon reads them. Commands built with a third delegate
        /// also get a method that takes a bool and enables or disables their ribbon button.
        /// </summary>
        static VividRibbonCommands()
        {
            ReconnectToServiceCommand = new PermissionedCommand<object>(ReconnectToServiceExecute, ReconnectToServiceCanExecute);
            LaunchUserConfigCommand = new PermissionedCommand<object>(LaunchUserConfigExecute, LaunchUserConfigCanExecute);
            ServerReportsWindowCommand = new PermissionedCommand<object>(ServerReportsWindowExecute, ServerReportsWindowCanExecute);
            LoadReportQuickBrowseCommand = new PermissionedCommand<object>(LoadReportQuickBrowseExecute, LoadReportQuickBrowseCanExecute);
            PublishPaneToggleCommand = new PermissionedCommand<Nullable<bool>>(PublishPaneToggleExecute, PublishPaneToggleCanExecute);
            DataMappingEditorPaneToggleCommand = new PermissionedCommand<Nullable<bool>>(DataMappingEditorPaneToggleExecute, DataMappingEditorPaneToggleCanExecute);
            MdxQueryPaneToggleCommand = new PermissionedCommand<Nullable<bool>>(MdxQueryPaneToggleExecute, MdxQueryPaneToggleCanExecute);
            PivotTableEditorPaneToggleCommand = new PermissionedCommand<Nullable<bool>>(PivotTableEditorPaneToggleExecute, PivotTableEditorPaneToggleCanExecute);
            AdministrationPaneToggleCommand = new PermissionedCommand<Nullable<bool>>(AdministrationPaneToggleExecute, AdministrationPaneToggleCanExecute);
            MembershipPaneToggleCommand = new PermissionedCommand<Nullable<bool>>(MembershipPaneToggleExecute, MembershipPaneToggleCanExecute);
            CommentPaneToggleCommand = new PermissionedCommand<Nullable<bool>>(CommentPaneToggleExecute, CommentPaneToggleCanExecute);
            TaskQueuePaneToggleCommand = new PermissionedCommand<Nullable<bool>>(TaskQueuePaneToggleExecute, TaskQueuePaneToggleCanExecute);
            // PteRestore, AddComment, EditItem and RefreshPivotTable are the only commands that
            // get the third, button-toggling delegate.
            PteRestoreToggleCommand = new PermissionedCommand<Nullable<bool>>(PteRestoreToggleExecute, PteRestoreToggleCanExecute, PteRestoreToggleDisableEnable);
            HelpCommand = new PermissionedCommand<IContextSensitiveHelpProvider>(HelpExecute, HelpCanExecute);
            AddCommentCommand = new PermissionedCommand<object>(AddCommentExecute, AddCommentCanExecute, AddCommentDisableEnable);
            AboutVividCommand = new PermissionedCommand<object>(AboutVividExecute, AboutVividCanExecute);
            AddGeoVizCommand = new PermissionedCommand<object>(AddGeoVizExecute, AddGeoVizCanExecute);
            EditItemCommand = new PermissionedCommand<object>(EditItemExecute, EditItemCanExecute, EditItemDisableEnable);
            RefreshPivotTableCommand = new PermissionedCommand<object>(RefreshPivotTableExecute, RefreshPivotTableCanExecute, RefreshPivotTableDisableEnable);
        }

        /// <summary>
        /// Initializes the command class.
        /// </summary>
        public static void Initialize()
        {
        }
        #endregion

        private static void ReconnectToServiceExecute(object notUsed)
        {
            // There are no null checks here, so ContextManager and its CurrentContext must already
            // exist, or a NullReferenceException is thrown.
            VividGlobals.VividAddIn.ContextManager.CurrentContext.ServiceConnector.ConnectClient();
        }

        private static bool ReconnectToServiceCanExecute(object notUsed)
        {
            return true;
        }

        private static void LaunchUserConfigExecute(object notUsed)
        {
            // Builds a host window with the "Configuration Options" title, a UserConfig view with
            // a new view model, the shared context manager and the Vivid icon.
            WpfHost userConfigWindow = new WpfHost("userConfigWindow",
                "Configuration Options",
                new UserConfig(new UserConfigViewModel()),
                true,
                1,
                false,
                VividGlobals.VividAddIn.ContextManager,
                true,
                false,
                Helper.GetIcon("VividSymbol.ico"));

            // Shows the window as a child of the Excel window rather than as a free-standing one.
            Helper.ShowFormAsExcelChild(userConfigWindow, true);
        }

        private static bool LaunchUserConfigCanExecute(object notUsed)
        {
            return true;
        }

        private static void ServerReportsWindowExecute(object notUsed)
        {
            // Same host setup as the configuration window, but the view is the server report list,
            // which is handed the context manager.
            WpfHost serverReportListWindow = new WpfHost("serverReportListWindow",
                "Server Report List",
                new ServerReportList(VividGlobals.VividAddIn.ContextManager),
                true,
                1,
                false,
                VividGlobals.VividAddIn.ContextManager,
                true,
                false,
                Helper.GetIcon("VividSymbol.ico"));

            Helper.ShowFormAsExcelChild(serverReportListWindow, true);
        }

        private static bool ServerReportsWindowCanExecute(object notUsed)
        {
            return true;
        }

        /// <summary>
        /// The parameter is the ribbon button that was clicked, not a command argument.
        /// </summary>
        private static void LoadReportQuickBrowseExecute(object sender)
        {
            // The direct cast throws InvalidCastException for any sender that is not a
            // RibbonButton. A null sender passes the cast and is stopped by the check below.
            RibbonButton theButton = (RibbonButton)sender;

            // The button's Tag must hold a boxed int report id. For example, Tag 42 opens report
            // 42; a missing or non-int Tag does nothing.
            if (theButton != null && theButton.Tag is Int32)
            {
                int reportId = (int)theButton.Tag;
                VividGlobals.VividAddIn.ContextManager.OpenReportById(reportId);
            }
        }

        private static bool LoadReportQuickBrowseCanExecute(object notUsed)
        {
            return true;
        }

        private static void PublishPaneToggleExecute(Nullable<bool> toggleOn)
        {
            // A null value means no state was given, so the pane keeps its current visibility.
            if (toggleOn.HasValue)
            {
                Globals.Ribbons.VividRibbon.PublishVisibility = toggleOn.Value;
            }
        }

        private static bool PublishPaneToggleCanExecute(Nullable<bool> toggleOn)
        {
            return true;
        }

        private static void DataMappingEditorPaneToggleExecute(Nullable<bool> toggleOn)
        {
            if (toggleOn.HasValue)
            {
                Globals.Ribbons.VividRibbon.DataMappingEditorVisibility = toggleOn.Value;
            }
        }

        private static bool DataMappingEditorPaneToggleCanExecute(Nullable<bool> toggleOn)
        {
            return true;
        }
        private static void MdxQueryPaneToggleExecute(Nullable<bool> toggleOn)
        {
            if (toggleOn.HasValue)
            {
                Globals.Ribbons.VividRibbon.MdxQueryVisibility = toggleOn.Value;
            }
        }

        private static bool MdxQueryPaneToggleCanExecute(Nullable<bool> toggleOn)
        {
            return true;
        }

        private static void PivotTableEditorPaneToggleExecute(Nullable<bool> toggleOn)
        {
            if (toggleOn.HasValue)
            {
                Globals.Ribbons.VividRibbon.PivotTableEditorVisibility = toggleOn.Value;
                // Unlike the other pane toggles, this one also stores the choice in user settings
                // and saves at once, so the next session starts with the same editor visibility.
                Settings.Default.ExplicitPteVisibility = toggleOn.Value;
                Settings.Default.Save();
            }
        }

        private static bool PivotTableEditorPaneToggleCanExecute(Nullable<bool> toggleOn)
        {
            return true;
        }

        private static void AdministrationPaneToggleExecute(Nullable<bool> toggleOn)
        {
            if (toggleOn.HasValue)
            {
                Globals.Ribbons.VividRibbon.AdministrationVisibility = toggleOn.Value;
            }
        }

        private static bool AdministrationPaneToggleCanExecute(Nullable<bool> toggleOn)
        {
            return true;
        }

        private static void MembershipPaneToggleExecute(Nullable<bool> toggleOn)
        {
            if (toggleOn.HasValue)
            {
                Globals.Ribbons.VividRibbon.MembershipVisibility = toggleOn.Value;
            }
        }

        private static bool MembershipPaneToggleCanExecute(Nullable<bool> toggleOn)
        {
            return true;
        }
        private static void CommentPaneToggleExecute(Nullable<bool> toggleOn)
        {
            if (toggleOn.HasValue)
            {
                // The bool is stored as IsGlobalView on the context of the active workbook, not as
                // a pane visibility.
                VividAddIn.WorkbookContext[VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook].IsGlobalView = toggleOn.Value;
                // Turning it on also shows the comments pane. Turning it off leaves the pane as it
                // is.
                if (toggleOn.Value)
                {
                    Globals.ThisAddIn.CommentsTaskPane.Visible = true;
                }
            }
        }

        private static bool CommentPaneToggleCanExecute(Nullable<bool> toggleOn)
        {
            return true;
        }

        private static void TaskQueuePaneToggleExecute(Nullable<bool> toggleOn)
        {
            if (toggleOn.HasValue)
            {
                // Sets the task queue pane on the add-in itself rather than a flag on the ribbon.
                Globals.ThisAddIn.TaskQueuePane.Visible = toggleOn.Value;
            }
        }

        private static bool TaskQueuePaneToggleCanExecute(Nullable<bool> toggleOn)
        {
            return true;
        }

        private static void PteRestoreToggleExecute(Nullable<bool> toggleOn)
        {
            if (toggleOn.HasValue)
            {
                Globals.Ribbons.VividRibbon.PteRestoreVisibility = toggleOn.Value;
            }
        }

        private static bool PteRestoreToggleCanExecute(Nullable<bool> toggleOn)
        {
            try
            {
                // Reading the current report, pivot table manager or sheet throws if any of them
                // is missing; the catch below then turns that into true.
                CapabilitiesAsset capAsset = new CapabilitiesAsset
                {
                    ReportId = VividGlobals.VividAddIn.ContextManager.CurrentContext.Report.ReportID,
                    PivotTableName = VividGlobals.VividAddIn.ContextManager.CurrentPivotTableManager.PivotTableName,
                    SheetName = VividGlobals.VividAddIn.ApplicationInterface.ActiveSheet.Name
                };

                PermissionResult result = CapabilitiesManager.RequestForPermission("VividRibbonCommands.PteRestoreToggleCommand", capAsset);
                // Indeterminate counts as allowed, so only a clear denial disables the command.
                if (result.PermissionStatus == PermissionStatus.Granted ||
                    result.PermissionStatus == PermissionStatus.Indeterminate)
                {
                    return true;
                }
                else
                {
                    // WhyNot keeps the service's reason so it can be shown for the disabled
                    // command.
                    PteRestoreToggleCommand.WhyNot = result.Description;
                    return false;
                }
            }
            catch (Exception)
            {
                // Any failure while checking leaves the command enabled.
                return true;
            }
        }

        private static void PteRestoreToggleDisableEnable(bool toggle)
        {
            if (toggle)
            {
                // Enabling does not turn the button on directly. It hands the current pivot table
                // manager to EnableDisablePerspectivesButtons, which decides the final state;
                // disabling switches the button off directly.
                Globals.Ribbons.VividRibbon.EnableDisablePerspectivesButtons(VividGlobals.VividAddIn.ContextManager.CurrentPivotTableManager);
            }
            else
            {
                Globals.Ribbons.VividRibbon.PteRestoreToggleButton.Enabled = false;
            }
        }

        private static void HelpExecute(IContextSensitiveHelpProvider helpProvider)
        {
            if (helpProvider != null)
            {
                // The provider's DocumentationPath picks the help topic that opens.
                VividHelpSystem.ShowContextSensitiveHelp(helpProvider.DocumentationPath);
            }
            else  // we have no object we can interrogate for a help topic so show standard help window
            {
                VividHelpSystem.ShowContextSensitiveHelp(String.Empty);
            }
        }

        private static bool HelpCanExecute(IContextSensitiveHelpProvider helpProvider)
        {
            return true;
        }

        private static void AddCommentExecute(object notUsed)
        {
            VividAddIn.AddNewComment(VividGlobals.VividAddIn.ContextManager);
        }

        private static bool AddCommentCanExecute(object notUsed)
        {
            // When there is no report, cell or sheet to describe, the command reports itself
            // allowed without asking the permission service.
            if (VividGlobals.VividAddIn.ContextManager == null
                || VividGlobals.VividAddIn.ContextManager.CurrentContext == null
                || VividGlobals.VividAddIn.ContextManager.CurrentContext.Report == null
                || VividGlobals.VividAddIn.ApplicationInterface.ActiveCell == null
                || VividGlobals.VividAddIn.ApplicationInterface.ActiveSheet == null)
            {
                return true;
            }

            // The asset names the report, the active cell's address and the sheet, so permission
            // can depend on the exact cell.
            CapabilitiesAsset capAsset = new CapabilitiesAsset
            {
                ReportId = VividGlobals.VividAddIn.ContextManager.CurrentContext.Report.ReportID,
                CellRange = VividGlobals.VividAddIn.ApplicationInterface.ActiveCell.GetAddress(true, true, Ixvatro.ReportInterface.ReferenceStyle.XlA1, null, null),
                SheetName = VividGlobals.VividAddIn.ApplicationInterface.ActiveSheet.Name
            };
            PermissionResult result = CapabilitiesManager.RequestForPermission("VividRibbonCommands.AddCommentCommand", capAsset);
            if (result.PermissionStatus == PermissionStatus.Granted ||
                result.PermissionStatus == PermissionStatus.Indeterminate)
            {
                return true;
            }
            else
            {
                AddCommentCommand.WhyNot = result.Description;
                return false;
            }
        }

        private static void AddCommentDisableEnable(bool toggle)
        {
            if (toggle)
            {
                // Permission is recorded on the context manager, but the button is enabled only
                // while no comment is active. For example, permitted with a comment open gives a
                // disabled button.
                VividGlobals.VividAddIn.ContextManager.IsCommentPermissioned = true;
                Globals.Ribbons.VividRibbon.AddCommentButton.Enabled = !VividGlobals.VividAddIn.ContextManager.IsCommentActive;
            }
            else
            {
                // On denial both the recorded permission and the button are switched off.
                VividGlobals.VividAddIn.ContextManager.IsCommentPermissioned = false;
                Globals.Ribbons.VividRibbon.AddCommentButton.Enabled = false;
            }
        }

        private static void AboutVividExecute(object notUsed)
        {
            // Passes the running assembly's name, the current deployment only when the add-in is
            // network deployed (otherwise null) and a pack URI to the logo image in the Vivid
            // assembly.
            AboutDialogBox adb = new AboutDialogBox(System.Reflection.Assembly.GetExecutingAssembly().GetName(),
                System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed ? System.Deployment.Application.ApplicationDeployment.CurrentDeployment : null,
                new Uri("pack://application:,,,/Vivid;component/images/VividFullLogo.png"));

            adb.Show();
        }

        private static bool AboutVividCanExecute(object notUsed)
        {
            return true;
        }

        private static void AddGeoVizExecute(object notUsed)
        {
            Visualizers.Configuration.VisualizerConfiguration.AddNewGeoVis(VividGlobals.VividAddIn.ContextManager);
        }

        private static bool AddGeoVizCanExecute(object notUsed)
        {
            return true;
        }

        private static void EditItemExecute(object notUsed)
        {
            // If any link from the context manager down to the cube cache is missing, the command
            // does nothing.
            if (VividGlobals.VividAddIn.ContextManager != null
                && VividGlobals.VividAddIn.ContextManager.CurrentContext!=null
                && VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable != null
                && VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache != null)
            {
                ViewModel.CubeItemCacheViewModel item = VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache.SelectedItem;
                // The choice depends on the type of the selected view model. Dimension, measure
                // group, hierarchy and display folder all open the folder editor. A null selection
                // or any other type matches no branch and does nothing.
                if (item is ViewModel.DimensionCacheViewModel || item is ViewModel.MeasureGroupCacheViewModel || item is ViewModel.HierarchyCacheViewModel || item is ViewModel.DisplayFolderCacheViewModel)
                {
                    VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache.EditFolder();
                }
                else if (item is ViewModel.AttributeCacheViewModel)
                {
                    VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache.EditAttribute();
                }
                else if (item is ViewModel.MeasureCacheViewModel)
                {
                    VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache.EditMeasure();
                }
            }
        }

        private static bool EditItemCanExecute(object notUsed)
        {
            try
            {
                // Each field is filled inside its own try block, so a failure to read one of them
                // leaves only that field unset and the request is still made with the rest.
                CapabilitiesAsset capAsset = new CapabilitiesAsset();
                try
                {
                    if (VividGlobals.VividAddIn.ContextManager.CurrentContext.Report != null)
                    {
                        capAsset.ReportId = VividGlobals.VividAddIn.ContextManager.CurrentContext.Report.ReportID;
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    if (VividGlobals.VividAddIn.ContextManager.CurrentPivotTableManager != null)
                    {
                        capAsset.PivotTableName = VividGlobals.VividAddIn.ContextManager.CurrentPivotTableManager.PivotTableName;
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    if (VividGlobals.VividAddIn.ApplicationInterface.ActiveSheet != null)
                    {
                        capAsset.SheetName = VividGlobals.VividAddIn.ApplicationInterface.ActiveSheet.Name;
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    if (VividGlobals.VividAddIn.ContextManager.CurrentContext != null
                        && VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable != null
                        && VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache != null
                        && VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache.SelectedItem != null)
                    {
                        // The selected item's Name is what is sent as the unique name of the cube
                        // item.
                        capAsset.CubeItemCacheUniqueName = VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache.SelectedItem.Name;
                    }
                }
                catch (Exception)
                {
                }

                PermissionResult result = CapabilitiesManager.RequestForPermission("VividRibbonCommands.EditItemCommand", capAsset);
                if (result.PermissionStatus == PermissionStatus.Granted ||
                    result.PermissionStatus == PermissionStatus.Indeterminate)
                {
                    return true;
                }
                else
                {
                    EditItemCommand.WhyNot = result.Description;
                    return false;
                }
            }
            catch (Exception)
            {
                // Unlike PteRestore, any failure here disables the command.
                return false;
            }
        }

        private static void EditItemDisableEnable(bool toggle)
        {
            if (toggle)
            {
                // As with PteRestore, enabling is left to EnableDisablePerspectivesButtons; only
                // disabling sets the button directly.
                Globals.Ribbons.VividRibbon.EnableDisablePerspectivesButtons(VividGlobals.VividAddIn.ContextManager.CurrentPivotTableManager);
            }
            else
            {
                Globals.Ribbons.VividRibbon.EditItemButton.Enabled = false;
            }
        }

        private static void RefreshPivotTableExecute(object notUsed)
        {
            if (VividGlobals.VividAddIn.ContextManager != null
                && VividGlobals.VividAddIn.ContextManager.CurrentContext != null
                && VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable != null)
            {
                var cc = VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache;
            }
        }

        private static bool RefreshPivotTableCanExecute(object notUsed)
        {
            return true;
        }

        private static void RefreshPivotTableDisableEnable(bool toggle)
        {
            // The button's enabled state follows the bool directly, with no further check.
            Globals.Ribbons.VividRibbon.RefreshPivotTableButton.Enabled = toggle;
        }
    }
}
