/*
 * Drives the Vivid ribbon tab. It turns ribbon clicks into shared VividRibbonCommands or
 * cube-cache actions, and it enables or disables buttons whenever the ContextManager reports a new
 * current pivot table, a comment-state change or an edit-mode change. The report browse menus are
 * rebuilt from the service connector each time they open: each shows one status button or a
 * deduplicated report list. Cube search runs on a BackgroundWorker that reads the scope and terms
 * from the ribbon, and its completion handler fills the SearchResults menu with buttons that add
 * fields to the current pivot table. The visibility properties keep the toggle buttons in step
 * with their panes and raise PropertyChanged so that bound views can react.
 */
namespace Ixvatro.Vivid
{
   using System;
   using System.Collections.Generic;
   using System.Collections;
   using System.Security;
   using System.Linq;
   using System.Windows;
   using System.Windows.Media.Imaging;
   using System.Text;
   using System.Windows.Controls;
   using System.Windows.Media;
   using System.Globalization;
   using Utility;
   using DataContracts;
   using Microsoft.Office.Tools.Ribbon;
   using System.ComponentModel;
   using Excel = Microsoft.Office.Interop.Excel;
   using ADODB;

   /// <summary>
   /// Ribbon component.
   /// </summary>
   public partial class VividRibbon : RibbonBase, INotifyPropertyChanged
   {
      /// <summary>
      /// Max visualizer menu count.
      /// </summary>
      public const int MaxVisualizerTiles = 32;

      /// <summary>
      /// The number of non-visualizer controls.
      /// </summary>
      public const int NonVisualizerControls = 2;

      /// <summary>
      /// Backing fields for the pane visibility properties below. A setter that checks for change
      /// writes here first and then copies the value into its toggle's Checked state.
      /// </summary>
      private bool _mdxQueryVisibility;
      private bool _publishVisibility;
      private bool _administrationVisibility;
      private bool _membershipVisibility;
      private bool _pivotTableEditorVisibility;
      private bool _dataMappingEditorVisibility;
      private bool _pteRestoreVisibility;
      private bool _inEditMode;
      /// <summary>
      /// Set only through the ContextManager property, which moves the event subscriptions from the
      /// old manager to the new one. Most handlers here dereference it and its CurrentContext
      /// without a null check, so it must be assigned before the ribbon receives events.
      /// </summary>
      private ContextManager _contextManager;

      /// <summary>
      /// Cached error image. It is null until the ErrorIcon getter first loads it, and it is reused
      /// after that.
      /// </summary>
      private System.Drawing.Image _errorIcon;

      /// <summary>
      /// Designer container for the ribbon's components. Dispose releases it only when disposing is
      /// true.
      /// </summary>
      private System.ComponentModel.IContainer components;

      internal RibbonSplitButton ReportsButton;
      internal RibbonMenu BrowseMine;
      internal RibbonMenu BrowseOrganization;
      internal RibbonMenu BrowseRole;
      internal RibbonMenu BrowseTags;
      internal RibbonGroup ReportBrowserGroup;
      internal RibbonGroup SearchGroup;
      internal RibbonGroup AdministrationGroup;
      internal RibbonGroup HelpGroup;
      internal RibbonComboBox SearchScopeComboBox;
      internal RibbonEditBox SearchTerms;
      internal RibbonMenu SearchResults;
      internal RibbonToggleButton CalculationsToggle;
      internal RibbonToggleButton MdxQueryToggle;
      internal RibbonToggleButton PublishToggle;
      internal RibbonButton HelpButton;
      internal RibbonToggleButton AdministrationToggle;
      internal RibbonToggleButton PivotTableEditorToggle;
      internal RibbonButton AddCommentButton;
      internal RibbonToggleButton CommentPaneToggleButton;
      internal RibbonToggleButton MembershipToggleButton;
      internal RibbonButton AddGeoControlButton;
      internal RibbonGroup GeographyGroup;
      internal RibbonToggleButton DataMappingEditorToggle;
      internal RibbonButton AboutButton;
      internal RibbonGroup PerspectiveGroup;
      internal RibbonSplitButton AddItemSplitButton;
      internal RibbonButton EditItemButton;
      internal RibbonButton DeleteItemButton;
      internal RibbonToggleButton PteRestoreToggleButton;
      internal RibbonButton AddCalculatedMeasureButton;
      internal RibbonButton AddNamedSetButton;
      internal RibbonButton AddDisplayFolderButton;
      internal RibbonButton RestoreItemButton;
      internal RibbonGroup AdvancedGroup;
      internal RibbonToggleButton TaskQueueToggleButton;
      internal RibbonButton SettingsButton;
      internal RibbonButton RefreshPivotTableButton;
      internal RibbonSplitButton PowerPivotCleanse;
      internal RibbonButton PublishAndCloseButton;
      internal RibbonButton PublishAndReopen;
      internal RibbonButton PublishHelpButton;
      internal RibbonButton GettingStartedVideoButton;
      
      /// <summary>
      /// Ribbon Constructor.
      /// </summary>
      public VividRibbon()
         : base(Globals.Factory.GetRibbonFactory())
      {
      
         // A failure in InitializeComponent or in the settings subscription is caught and shown to
         // the user as a message box instead of being thrown, so the constructor always returns.
         try
         {
            this.InitializeComponent();

            // Watching the user settings lets a change to SearchExactMatch or
            // SearchMemberProperties rerun the current search through Default_PropertyChanged.
            Ixvatro.Vivid.Properties.Settings.Default.PropertyChanged += this.Default_PropertyChanged;
         }
         catch (Exception ex)
         {
            MessageBox.Show(string.Format(CultureInfo.CurrentCulture, "Unable to properly create Vivid Ribbon due to {0}", ex.Message));
         }
      }

      /// <summary>
      /// Gets or sets the context manager.
      /// </summary>
      /// <value>The context manager.</value>
      public ContextManager ContextManager
      {
         get
         {
            return this._contextManager;
         }

         set
         {
            // Handlers are removed from the previous manager before the new one is stored, so a
            // replaced manager no longer drives the pivot-table, IsCommentActive and edit-mode
            // handlers here.
            if (_contextManager != null)
            {
               _contextManager.CurrentPivotTableChanged -= this.contextManager_CurrentPivotTableChanged;
               this.ContextManager.PropertyChanged -= new PropertyChangedEventHandler(this.ContextManager_PropertyChanged);
               _contextManager.EnterEditMode -= this.contextManager_EnterEditMode;
               _contextManager.ExitEditMode -= this.contextManager_ExitEditMode;
            }

            this._contextManager = value;
            // All four events are attached to the new manager: a pivot table change refreshes
            // search and perspective buttons, IsCommentActive changes and edit mode toggle
            // AddCommentButton.
            _contextManager.CurrentPivotTableChanged += this.contextManager_CurrentPivotTableChanged;
            _contextManager.PropertyChanged += new PropertyChangedEventHandler(this.ContextManager_PropertyChanged);
            _contextManager.EnterEditMode += this.contextManager_EnterEditMode;
            _contextManager.ExitEditMode += this.contextManager_ExitEditMode;
         }
      }

      /// <summary>
      /// Gets or sets MDX Query Visibility.
      /// </summary>
      public bool MdxQueryVisibility 
      { 
         get 
         { 
            return _mdxQueryVisibility; 
         } 
         
         set 
         {
             // The change check stops a repeated assignment from touching the toggle and raising
             // PropertyChanged again. The same pattern is used by PublishVisibility,
             // AdministrationVisibility, MembershipVisibility and PteRestoreVisibility.
             if (_mdxQueryVisibility != value)
             {
                _mdxQueryVisibility = value;
                // Keeps the ribbon toggle in step when the pane is shown or hidden from code
                // rather than from the button itself.
                this.MdxQueryToggle.Checked = _mdxQueryVisibility;

                this.OnPropertyChanged("MdxQueryVisibility");
             }
         } 
      }

      /// <summary>
      /// Gets or sets whether the PivotTableEditor TaskPane should be visible or not.
      /// </summary>
      public bool PivotTableEditorVisibility
      {
         get
         {
            return _pivotTableEditorVisibility;
         }

         set
         {
            // Unlike the checked properties, this setter has no change check and does not update a
            // toggle, so every assignment raises PropertyChanged even if the value is unchanged.
            // DataMappingEditorVisibility behaves the same way.
            _pivotTableEditorVisibility = value;
            this.OnPropertyChanged("PivotTableEditorVisibility");
         }
      }

      /// <summary>
      /// Gets or sets whether the DataMappingEditor TaskPane should be visible or not.
      /// </summary>
      public bool DataMappingEditorVisibility
      {
         get
         {
            return _dataMappingEditorVisibility;
         }

         set
         {
            _dataMappingEditorVisibility = value;
            this.OnPropertyChanged("DataMappingEditorVisibility");
         }
      }

      /// <summary>
      /// Gets or sets the publish visibility.
      /// </summary>
      /// <value>The publish visibility.</value>
      public bool PublishVisibility
      {
         get
         {
            return this._publishVisibility;
         }

         set
         {
            if (_publishVisibility != value)
            {
               this._publishVisibility = value;
               this.PublishToggle.Checked = _publishVisibility;

               this.OnPropertyChanged("PublishVisibility");
            }
         }
      }

      /// <summary>
      /// Gets or sets with the administration module is visible or not.
      /// </summary>
      public bool AdministrationVisibility
      {
         get
         {
            return this._administrationVisibility;
         }

         set
         {
            if (_administrationVisibility != value)
            {
               this._administrationVisibility = value;
               this.AdministrationToggle.Checked = _administrationVisibility;

               this.OnPropertyChanged("AdministrationVisibility");
            }
         }
      }

      /// <summary>
      /// Gets or sets with the membership module is visible or not.
      /// </summary>
      public bool MembershipVisibility
      {
         get
         {
            return this._membershipVisibility;
         }

         set
         {
            if (_membershipVisibility != value)
            {
               this._membershipVisibility = value;
               this.MembershipToggleButton.Checked = _membershipVisibility;

               this.OnPropertyChanged("MembershipVisibility");
            }
         }
      }

      /// <summary>
      /// Is Pte Restore active or not?
      /// </summary>
      public bool PteRestoreVisibility
      {
         get
         {
            return this._pteRestoreVisibility;
         }

         set
         {
            if (_pteRestoreVisibility != value)
            {
               this._pteRestoreVisibility = value;

               // The new value is also written into the add-in's static HideDeletedItemsMode,
               // which is not owned by this ribbon.
               VividAddIn.HideDeletedItemsMode = _pteRestoreVisibility;

               // The cube cache is reached only after each link of the chain from the add-in to
               // the current pivot table's CubeCache is checked for null. With no pivot table
               // loaded, only the flag and the PropertyChanged event change.
               if (VividGlobals.VividAddIn.ContextManager != null &&
                  VividGlobals.VividAddIn.ContextManager.CurrentContext != null &&
                  VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable != null &&
                  VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache != null)
               {
                  // Raising dimension and measure change notifications lets views bound to the
                  // cube cache rebuild their lists under the new mode.
                  VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache.ChangeNotifyDimensions();
                  VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache.ChangeNotifyMeasures();
               }

               this.OnPropertyChanged("PteRestoreVisibility");
            }
         }
      }

      private void ContextManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         // Only the IsCommentActive property is acted on, and AddCommentButton is enabled exactly
         // when no comment is active, the user has comment permission and edit mode is off. Other
         // property names from the manager are ignored.
         if (e.PropertyName.Equals("IsCommentActive"))
         {
            this.AddCommentButton.Enabled = !_inEditMode && !this.ContextManager.IsCommentActive && this.ContextManager.IsCommentPermissioned;
         }
      }

      private void contextManager_ExitEditMode(object sender, EventArgs e)
      {
         // After edit mode ends, AddCommentButton is enabled only if no comment is active and the
         // user has comment permission. Both conditions come from the manager.
         _inEditMode = false;
         this.AddCommentButton.Enabled = !this.ContextManager.IsCommentActive && this.ContextManager.IsCommentPermissioned;
      }

      private void contextManager_EnterEditMode(object sender, EventArgs e)
      {
         // AddCommentButton stays off for the whole edit session, until
         // contextManager_ExitEditMode recomputes its state.
         _inEditMode = true;
         this.AddCommentButton.Enabled = false;
      }

      private void contextManager_CurrentPivotTableChanged(object sender, EventArgs e)
      {
         // The search scope list depends on the current pivot table's field names, so it is
         // rebuilt only when a pivot table exists. When it is null, the old scope items remain.
         if (_contextManager.CurrentContext.CurrentPivotTable != null)
         {
            this.ReloadSearchScopeItems();
         }

         var pivotTableManager = _contextManager.CurrentContext.CurrentPivotTable;

         // The editor toggle needs both an active pivot table and the DisableVividPte setting to
         // be off. The geography button depends only on an active pivot table.
         this.PivotTableEditorToggle.Enabled = _contextManager.CurrentContext.IsPivotTableActive && !Ixvatro.Vivid.Properties.Settings.Default.DisableVividPte;
         this.AddGeoControlButton.Enabled = _contextManager.CurrentContext.IsPivotTableActive;

         // When DisableVividPte is set, the MDX, search and perspective controls are not touched
         // here, so they keep whatever state they had before.
         if (!Ixvatro.Vivid.Properties.Settings.Default.DisableVividPte)
         {
            this.MdxQueryToggle.Enabled = _contextManager.CurrentContext.IsPivotTableActive;

            this.SearchScopeComboBox.Enabled = _contextManager.CurrentContext.IsPivotTableActive;
            this.SearchTerms.Enabled = _contextManager.CurrentContext.IsPivotTableActive;
            this.SearchResults.Enabled = _contextManager.CurrentContext.IsPivotTableActive;

            this.EnableDisablePerspectivesButtons(pivotTableManager);
         }
   }

      /// <summary>
      /// Enable or disable perspective buttons.
      /// </summary>
      /// <param name="pivotTableManager">Current pivot table.</param>
      public void EnableDisablePerspectivesButtons(PivotTableManager pivotTableManager)
      {
         // With no pivot table, no current layout, or DisableVividPte set, every perspective
         // button is turned off at once, and the selection-based rules in
         // EnableDisablePerspectiveButtonsForSelection are skipped.
         if (pivotTableManager == null || pivotTableManager.CurrentLayout == null || Ixvatro.Vivid.Properties.Settings.Default.DisableVividPte)
         {
            this.DeleteItemButton.Enabled = false;
            this.AddItemSplitButton.Enabled = false;
            this.EditItemButton.Enabled = false;
            this.RestoreItemButton.Enabled = false;
            this.AddNamedSetButton.Enabled = false;
            this.AddCalculatedMeasureButton.Enabled = false;
            this.AddDisplayFolderButton.Enabled = false;
            this.PteRestoreToggleButton.Enabled = false;
            this.RefreshPivotTableButton.Enabled = false;

            return;
         }

         // Delegates to the selection-aware rules, passing the cube cache, which may itself be
         // null.
         this.EnableDisablePerspectiveButtonsForSelection(pivotTableManager.CubeCache);
      }

      /// <summary>
      /// Enable or disable the pivot table editor.
      /// </summary>
      /// <param name="cubeCacheViewModel">Current cache view.</param>
      public void EnableDisablePerspectiveButtonsForSelection(Ixvatro.Vivid.ViewModel.CubeCacheViewModel cubeCacheViewModel)
      {
         // Restore mode and refresh depend only on whether a pivot table is active. Delete, add
         // and edit also need a non-null cube cache with a selected item.
         this.PteRestoreToggleButton.Enabled = _contextManager.CurrentContext.IsPivotTableActive;
         this.RefreshPivotTableButton.Enabled = _contextManager.CurrentContext.IsPivotTableActive;
         this.DeleteItemButton.Enabled = _contextManager.CurrentContext.IsPivotTableActive && cubeCacheViewModel != null && cubeCacheViewModel.SelectedItem != null;
         this.AddItemSplitButton.Enabled = _contextManager.CurrentContext.IsPivotTableActive && cubeCacheViewModel != null && cubeCacheViewModel.SelectedItem != null;
         this.EditItemButton.Enabled = _contextManager.CurrentContext.IsPivotTableActive && cubeCacheViewModel != null && cubeCacheViewModel.SelectedItem != null;

         // With no cube cache the restore, named-set, calculated-measure and display-folder
         // buttons are turned off, because the checks below dereference the
         // cache.
         if (cubeCacheViewModel == null)
         {
            this.RestoreItemButton.Enabled = false;
            this.AddNamedSetButton.Enabled = false;
            this.AddCalculatedMeasureButton.Enabled = false;
            this.AddDisplayFolderButton.Enabled = false;
            return;
         }

         // An item that carries an original name can be restored when it is hidden or when
         // OriginalName is non-null. For example, a visible item with OriginalName set still
         // enables Restore. Other items need Hidden to be true.
         if (cubeCacheViewModel.SelectedItem is IOriginalName)
         {
            this.RestoreItemButton.Enabled = _contextManager.CurrentContext.IsPivotTableActive && cubeCacheViewModel.SelectedItem != null &&
               (cubeCacheViewModel.SelectedItem.Hidden || ((IOriginalName)cubeCacheViewModel.SelectedItem).OriginalName != null);
         }
         else
         {
            this.RestoreItemButton.Enabled = _contextManager.CurrentContext.IsPivotTableActive && cubeCacheViewModel.SelectedItem != null && cubeCacheViewModel.SelectedItem.Hidden;
         }

         // A calculated measure can be added only when the overall selection is the selected
         // measure item. A named set below likewise needs the selection to be the selected
         // dimension item, and a display folder needs any selection.
         this.AddCalculatedMeasureButton.Enabled = _contextManager.CurrentContext.IsPivotTableActive && cubeCacheViewModel.SelectedItem != null &&
            cubeCacheViewModel.SelectedItem == cubeCacheViewModel.SelectedMeasureItem;

         this.AddNamedSetButton.Enabled = _contextManager.CurrentContext.IsPivotTableActive && cubeCacheViewModel.SelectedItem != null &&
            cubeCacheViewModel.SelectedItem == cubeCacheViewModel.SelectedDimensionItem;

         this.AddDisplayFolderButton.Enabled = _contextManager.CurrentContext.IsPivotTableActive && cubeCacheViewModel.SelectedItem != null;
      }

      internal void CubeCacheViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         // Only a change of SelectedItem affects button state. Events from a sender that is not a
         // CubeCacheViewModel are ignored.
         if (e.PropertyName == "SelectedItem")
         {
            var cubeCacheViewModel = sender as Ixvatro.Vivid.ViewModel.CubeCacheViewModel;

            if (cubeCacheViewModel == null)
            {
               return;
            }

            this.EnableDisablePerspectiveButtonsForSelection(cubeCacheViewModel);
         }
      }

     

      #region Ribbon Event Handlers
      private void VividRibbon_Load(object sender, RibbonUIEventArgs e)
      {
         // At ribbon load this sets restore mode to true. The backing field starts false, so the
         // change check passes, HideDeletedItemsMode is set and the cube cache is notified if one
         // exists.
         this.PteRestoreVisibility = true;
      }
      #endregion // Ribbon Event Handlers

      #region INotifyPropertyChanged

      /// <summary>
      /// Occurs when a property value changes.
      /// </summary>
      public event PropertyChangedEventHandler PropertyChanged;

      /// <summary>
      /// Notifies the views that the data model has changed.
      /// </summary>
      protected void OnPropertyChanged(string propertyName)
      {
         // The delegate is copied to a local so that a handler removed between the null check and
         // the call cannot cause a null invocation.
         PropertyChangedEventHandler handler = this.PropertyChanged;
         if (handler != null)
         {
            handler(this, new PropertyChangedEventArgs(propertyName));
         }
      }
      #endregion // INotifyPropertyChanged

      private void reconnectToServiceButton_Click(object sender, RibbonControlEventArgs e)
      {
         // This is the click target of the error button that GetErrorButton builds when the
         // service is unreachable. The command receives null as its parameter.
         if (VividRibbonCommands.ReconnectToServiceCommand.CanExecute(null))
         {
            VividRibbonCommands.ReconnectToServiceCommand.Execute(null);
         }
      }

      private void reportBrowserGroup_DialogLauncherClick(object sender, RibbonControlEventArgs e)
      {
         // Uses the same LaunchUserConfigCommand as SettingsButton_Click, passing the group as the
         // parameter.
         if (VividRibbonCommands.LaunchUserConfigCommand.CanExecute(sender))
         {
            VividRibbonCommands.LaunchUserConfigCommand.Execute(sender);
         }
      }

      private void reportsButton_Click(object sender, RibbonControlEventArgs e)
      {
         // The sender ribbon control is passed as the command parameter to both CanExecute and
         // Execute, and the command runs only if CanExecute allows it.
         if (VividRibbonCommands.ServerReportsWindowCommand.CanExecute(sender))
         {
            VividRibbonCommands.ServerReportsWindowCommand.Execute(sender);
         }
      }

      /// <summary>
      /// Returns a single status button to show in place of a browse menu's contents, or null when
      /// the menu should list the real items. The checks run in order: no connector, or
      /// disconnected and idle, gives an enabled reconnect button; disconnected but still
      /// connecting gives a disabled notice; connected with an empty list gives a disabled "There
      /// are no {reportType}" notice.
      /// </summary>
      private RibbonButton GetErrorButton(IList itemsList, string reportType)
      {
            RibbonButton Error = this.Factory.CreateRibbonButton();

         // Because && binds tighter than ||, this branch fires when the connector is null, or when
         // it is both disconnected and not processing in the background.
         if (_contextManager.CurrentContext.ServiceConnector == null ||
            !_contextManager.CurrentContext.ServiceConnector.Connected && !_contextManager.CurrentContext.ServiceConnector.BackgroundProcessing)
         {
            Error.Label = "Could not connect to Vivid service.  Click here to reconnect.";
            Error.Enabled = true;
            Error.Click += this.reconnectToServiceButton_Click;
         }
         else if (!_contextManager.CurrentContext.ServiceConnector.Connected && _contextManager.CurrentContext.ServiceConnector.BackgroundProcessing)
         {
            Error.Label = "Still attempting to connect to service.  Please try again in a few seconds.";
            Error.Enabled = false;
            // This button is disabled, so the reconnect handler attached here does not run until
            // another branch builds a new button.
            Error.Click += this.reconnectToServiceButton_Click;
         }
         else if (itemsList.Count == 0)
         {
            Error.Label = string.Format(CultureInfo.CurrentCulture, "There are no {0} for this user on the server.", reportType);
            Error.Enabled = false;
         }
         else
         {
            return null;
         }

         return Error;
      }

      private void browseMine_ItemsLoading(object sender, RibbonControlEventArgs e)
      {
         // The user's own reports are looked up by the ConnectedAs key before any connection
         // check; with no ServiceConnector the list is null and GetErrorButton shows reconnect.
         var connector = _contextManager.CurrentContext.ServiceConnector;
         var reports = connector == null ? null : connector.Reports[connector.ConnectedAs];
         // The menu is emptied on every open, so its contents always reflect the connector's
         // current lists and never pile up.
         this.BrowseMine.Items.Clear();

         RibbonButton error = this.GetErrorButton(reports, "reports");

         if (error != null)
         {
            this.BrowseMine.Items.Add(error);
         }
         else
         {
            BuildReportMenuContents(reports, BrowseMine);
         }
      }

      private void browseOrganization_ItemsLoading(object sender, RibbonControlEventArgs e)
      {
         this.BrowseOrganization.Items.Clear();
         var connector = _contextManager.CurrentContext.ServiceConnector;
         RibbonButton error = this.GetErrorButton(connector == null ? null : connector.Reports.OrganizationsWithReports, "organizations");

         if (error != null)
         {
            this.BrowseOrganization.Items.Add(error);
         }
         else
         {
            // The organization list is copied into a List of NamedEntity because
            // HierarchicalMenuItemContent takes the base type and IList is not covariant. The role
            // and tag menus below use the same conversion.
            this.HierarchicalMenuItemContent(ConvertList<Organization, NamedEntity>(_contextManager.CurrentContext.ServiceConnector.Reports.OrganizationsWithReports), BrowseOrganization);
         }
      }

      private void browseRole_ItemsLoading(object sender, RibbonControlEventArgs e)
      {
         this.BrowseRole.Items.Clear();
         var connector = _contextManager.CurrentContext.ServiceConnector;
         RibbonButton error = this.GetErrorButton(connector == null ? null : connector.Reports.RolesWithReports, "roles");

         if (error != null)
         {
            this.BrowseRole.Items.Add(error);
         }
         else
         {
            this.HierarchicalMenuItemContent(ConvertList<Role, NamedEntity>(_contextManager.CurrentContext.ServiceConnector.Reports.RolesWithReports), BrowseRole);
         }
      }

      private void browseTags_ItemsLoading(object sender, RibbonControlEventArgs e)
      {
         this.BrowseTags.Items.Clear();
         var connector = _contextManager.CurrentContext.ServiceConnector;
         RibbonButton error = this.GetErrorButton(connector == null ? null : connector.Reports.TagsWithReports, "tags");

         if (error != null)
         {
            this.BrowseTags.Items.Add(error);
         }
         else
         {
            this.HierarchicalMenuItemContent(ConvertList<Tag, NamedEntity>(_contextManager.CurrentContext.ServiceConnector.Reports.TagsWithReports), BrowseTags);
         }
      }

      /// <summary>
      /// Builds the report menu contents.
      /// </summary>
      /// <param name="reportList">The report list.</param>
      /// <param name="menu">Menu.</param>
      private void BuildReportMenuContents(IList<Report> reportList, RibbonMenu menu)
      {
         // Reports are keyed by their base report ID, falling back to their own ReportID when
         // BaseReportID is -1, so each report family produces one menu button.
         var reports = new Dictionary<int, Report>();

         // remove duplicate copies, leaving whichever is latest modified
         foreach (var r in reportList)
         {
            int reportOrBaseId = r.BaseReportID;
            if (reportOrBaseId == -1)
            {
               reportOrBaseId = r.ReportID;
            }

            Report keptReport;
            if (!reports.TryGetValue(reportOrBaseId, out keptReport))
            {
               reports[reportOrBaseId] = r;
            }
            else
            {
               // The strict comparison keeps the earlier record when two copies have the same
               // LastModifiedDate. For example, reports 12 and 15 that both have base 7 are
               // collapsed under key 7, keeping whichever was modified later, while report 9 with
               // base -1 is listed under key 9.
               if (r.LastModifiedDate > keptReport.LastModifiedDate)
               {
                  reports[reportOrBaseId] = r;
               }
            }
         }

         foreach (var report in reports.Values)
         {
            RibbonButton button = this.Factory.CreateRibbonButton();
            button.Label = report.Title;
            // The Tag holds the ReportID of the copy that was kept, not the base ID, and that Tag
            // is what loadReportButton_Click passes on to the load command.
            button.Tag = report.ReportID;
            // The description is cut to about 100 characters on word boundaries, followed by the
            // author's name and the last-modified time formatted for the current culture.
            button.Description = string.Format(CultureInfo.CurrentCulture, "{0}\nBy {1} {2} on {3}", FormatDescription(report.Description, 100), 
            report.Author.FirstName, report.Author.LastName, report.LastModifiedDate.ToString());
            button.Click += this.loadReportButton_Click;
            menu.Items.Add(button);
         }
      }

      /// <summary>
      /// Fills the menu with one submenu a named entity (organization, role or tag), each holding
      /// the buttons of the reports filed under that entity.
      /// </summary>
      /// <param name="entities">The entities that have reports.</param>
      /// <param name="menu">Menu.</param>
      private void HierarchicalMenuItemContent(IList<NamedEntity> entities, RibbonMenu menu)
      {
         foreach (NamedEntity entity in entities)
         {
            RibbonMenu entityMenu = this.Factory.CreateRibbonMenu();
            entityMenu.Label = entity.Name;
            BuildReportMenuContents(_contextManager.CurrentContext.ServiceConnector.Reports[entity], entityMenu);
            menu.Items.Add(entityMenu);
         }
      }

      /// <summary>
      /// Rebuilds the text from space-separated words, adding each word only if the current length
      /// plus that word fits within length. Each added word after the first added one is preceded
      /// by a space, so the result can reach length plus one. Example with "alpha beta gamma" and length
      /// 10: alpha gives 5 characters, then " beta" gives 10, the loop stops, and because 2 of 3
      /// words were used the result is "alpha beta...".
      /// </summary>
      private static string FormatDescription(string desc, uint length)
      {
         char[] wordBreakCharacters = new char[] { ' ' }; 
         var descArray = desc.Split(wordBreakCharacters, StringSplitOptions.RemoveEmptyEntries);
         StringBuilder sb = new StringBuilder();

         uint words = 0;
         // The loop ends once the builder reaches length. A word that does not fit is skipped, but
         // shorter words after it can still be added.
         for (uint i = 0; sb.Length < length && i < descArray.Length; i++)
         {
            if (sb.Length + descArray[i].Length <= length)
            {
               if (sb.Length != 0)
               {
                  sb.Append(" ");
               }

               sb.Append(descArray[i]);
               words++;
            }
         }

         // An ellipsis is added whenever any word was left out. An empty description splits into
         // no words and returns an empty string.
         if (words < descArray.Length)
         {
            sb.Append("...");
         }

         return sb.ToString();
      }

      private void loadReportButton_Click(object sender, RibbonControlEventArgs e)
      {
         // The clicked button is the parameter, so the command can read the ReportID stored in its
         // Tag.
         if (VividRibbonCommands.LoadReportQuickBrowseCommand.CanExecute(sender))
         {
            VividRibbonCommands.LoadReportQuickBrowseCommand.Execute(sender);
         }
      }

      private void Default_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         try
         {
            // Only the two search-option settings trigger a new search. Any error from starting it
            // is discarded, so a settings change never throws back into the settings object.
            if (e.PropertyName == "SearchExactMatch" || e.PropertyName == "SearchMemberProperties")
            {
               this.StartAsyncSearch();
            }
         }
         catch (Exception ex)
         {
            // Eat, but don't throw the exception
         }
      }

      /// <summary>
      /// Reload the search scope items.
      /// </summary>
      public void ReloadSearchScopeItems()
      {
         try
         {
            // The two fixed entries must keep the labels "Field List" and "Dimension Data",
            // because bw_DoWork compares the combo box text with those exact strings to choose the
            // search scope. Every other entry is one of the current pivot table's field names.
            SearchScopeComboBox.Items.Clear();

            var defaultItem = this.Factory.CreateRibbonDropDownItem();
            defaultItem.Label = "Field List";
            this.SearchScopeComboBox.Items.Add(defaultItem);

            var defaultSearchItem = this.Factory.CreateRibbonDropDownItem();
            defaultSearchItem.Label = "Dimension Data";
            this.SearchScopeComboBox.Items.Add(defaultSearchItem);

            if (_contextManager.CurrentContext.CurrentPivotTable != null)
            {
               foreach (var fieldName in _contextManager.CurrentContext.CurrentPivotTable.FieldNames)
               {
                  var item = this.Factory.CreateRibbonDropDownItem();
                  item.Label = fieldName;
                  this.SearchScopeComboBox.Items.Add(item);
               }
            }
         }
         catch (Exception ex)
         {
            // Eat ths error - need to guard against it since we can't update the items collection if its already online
         }
      }

      /// <summary>
      /// This is the ribbon callback for starting a search. It goes through the same path as a
      /// settings change.
      /// </summary>
      private void PerformSearch(object sender, RibbonControlEventArgs e)
      {
         try
         {
            this.StartAsyncSearch();
         }
         catch (Exception ex)
         {
            // Eat, but don't throw the exception
         }
      }

      private void StartAsyncSearch()
      {
         try
         {
            // Without an active pivot table nothing happens, and the results menu keeps its
            // previous label and state.
            if (_contextManager.CurrentContext == null || !_contextManager.CurrentContext.IsPivotTableActive)
            {
               return;
            }

            // The results menu is disabled with a "Searching" label until bw_RunWorkerCompleted
            // sets the final label and enabled state.
            this.SearchResults.Enabled = false;
            this.SearchResults.Label = "       Searching . . .";

            // Each search creates a new worker, and both handlers are attached before
            // RunWorkerAsync so that completion is always observed.
            BackgroundWorker bw = new BackgroundWorker();
            bw.WorkerSupportsCancellation = true;
            bw.DoWork += this.bw_DoWork;
            bw.RunWorkerCompleted += this.bw_RunWorkerCompleted;
            bw.RunWorkerAsync();
         }
         catch (Exception ex)
         {
            // Eat, but don't throw the exception
         }
      }

      private void bw_DoWork(object sender, DoWorkEventArgs e)
      {
         try
         {
            // With empty terms the method returns, leaving Result null, so the completion handler
            // shows "No Search Results".
            if (string.IsNullOrEmpty(this.SearchTerms.Text))
            {
               return;
            }

            bool searchByFolder = false;
            var searchScope = CubeSearchScope.FieldList;
            // The scope is chosen from the combo text. "Field List" searches the field list;
            // "Dimension Data" searches dimension data; any other text, such as a field name added
            // by ReloadSearchScopeItems, searches dimension data limited to that text, which is
            // passed as the last argument.
            if (this.SearchScopeComboBox.Text != "Field List")
            {
               searchScope = CubeSearchScope.DimensionData;
               if (this.SearchScopeComboBox.Text != "Dimension Data")
               {
                  searchByFolder = true;
               }
            }

            if (_contextManager.CurrentContext.CurrentPivotTable != null)
            {
               // The cube definition is built on first use and stored on the pivot table manager,
               // so later searches reuse it.
               if (_contextManager.CurrentContext.CurrentPivotTable.CubeDef == null)
               {
                  _contextManager.CurrentContext.CurrentPivotTable.CubeDef = _contextManager.CurrentContext.CurrentPivotTable.InitializeCubeDef(true);
               }

               CubeSearcher searcher = new CubeSearcher(_contextManager.CurrentContext.CurrentPivotTable.CubeDef, searchScope, this.SearchTerms.Text,
                  Ixvatro.Vivid.Properties.Settings.Default.SearchExactMatch, Ixvatro.Vivid.Properties.Settings.Default.SearchMemberProperties, searchByFolder ? this.SearchScopeComboBox.Text : null);
               // The Result set here is read by bw_RunWorkerCompleted. If an exception is caught
               // here, Result stays null and the search is reported as having no results.
               e.Result = searcher.Search();
            }
         }
         catch (Exception ex)
         {
            // Eat, but don't throw the exception
         }
      }

      private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
      {
         try
         {
            // A result that is null or not a List of CubeSearchMatch is treated as no results, and
            // the menu is disabled.
            var matches = e.Result as List<CubeSearchMatch>;

            if (matches == null)
            {
               this.SearchResults.Label = "       No Search Results";
               this.SearchResults.Enabled = false;
            }
            else
            {
               // The label shows the full match count, even when fewer buttons are created because
               // of the cap below.
               this.SearchResults.Enabled = matches.Count > 0;
               this.SearchResults.Label = string.Format(CultureInfo.CurrentCulture, "       {0} Results Found", matches.Count);

               this.SearchResults.Items.Clear();
               for (int i = 0; i < matches.Count; i++)
               {
                  // The break happens only once i exceeds 750, so indexes 0 through 750 are added,
                  // which is at most 751 buttons.
                  if (i > 750)
                  {
                     break; // Limit things, so Excel doesn't crash
                  }

                  CubeSearchMatch match = matches[i];
                  var b = this.Factory.CreateRibbonButton();
                  b.Label = match.Name;
                  // The Tag stores the unique name after SecurityElement.Escape has XML-escaped
                  // it. searchResultsButton_Click passes that escaped string to AddField
                  // unchanged.
                  b.Tag = SecurityElement.Escape(match.UniqueName);
                  b.ScreenTip = match.SearchMatchType;
                  b.SuperTip = ConstructSuperTip(match);
                  b.OfficeImageId = LookupImageMsoFromMatchType(match);
                  b.Click += this.searchResultsButton_Click;
                  this.SearchResults.Items.Add(b);
               }
            }
         }
         catch (Exception ex)
         {
            // Eat, but don't throw the exception
         }
      }

      /// <summary>
      /// The tooltip has four lines: the unique name, the description, a "Display Folder" heading
      /// preceded by a blank line, and the folder.
      /// </summary>
      private static string ConstructSuperTip(CubeSearchMatch match)
      {
         StringBuilder sb = new StringBuilder();
         sb.AppendLine(match.UniqueName);
         sb.AppendLine(match.Description);
         sb.AppendLine("\nDisplay Folder");
         sb.AppendLine(match.Folder);

         return sb.ToString();
      }

      private void searchResultsButton_Click(object sender, RibbonControlEventArgs e)
      {
         var rib = sender as RibbonButton;

         if (rib != null)
         {
            string uniqueName = rib.Tag as string;

            // Nothing is added when the Tag is missing or empty, or when no pivot table is
            // current.
            if (!string.IsNullOrEmpty(uniqueName))
            {
               if (_contextManager.CurrentContext.CurrentPivotTable != null)
               {
                  _contextManager.CurrentContext.CurrentPivotTable.AddField(uniqueName);
               }
            }
         }
      }

      /// <summary>
      /// Maps a match type to a built-in Office image name for the result button. A null match or
      /// an unlisted type returns an empty string.
      /// </summary>
      private static string LookupImageMsoFromMatchType(CubeSearchMatch match)
      {
         if (match != null)
         {
            switch (match.SearchMatchType)
            {
               case "Calculated Measure":
                  return "TableStyleTotalsRow";
               case "Measure":
                  return "AutoSum";
               case "Calculated Member":
                  return "PivotTableFormulasMenu";
               case "Member":
                  return "PivotTableClearMenu";
               case "Property":
                  return "PropertySheet";
               case "Dimension":
                  return "CreateTable";
               case "Attribute":
                  return "DesignXml";
               case "Hierarchy":
                  return "OrganizationChartInsert";
               case "Level":
                  return "OrganizationChartSelectLevel";
               case "KPI":
                  return "ProjectStatusReports";
               case "Named Set":
                  return "FieldCodes";
            }
         }

         return string.Empty;
      }

      private void dataMappingEditorToggle_Click(object sender, RibbonControlEventArgs e)
      {
         // The toggle's Checked state, already flipped by the click, is passed as the requested
         // pane visibility. The toggle handlers that follow all use this pattern with their own
         // pane commands.
         bool visible = ((RibbonToggleButton)sender).Checked;
         if (VividRibbonCommands.DataMappingEditorPaneToggleCommand.CanExecute(visible))
         {
            VividRibbonCommands.DataMappingEditorPaneToggleCommand.Execute(visible);
         }
      }

      private void mdxQueryToggle_Click(object sender, RibbonControlEventArgs e)
      {
         bool visible = ((RibbonToggleButton)sender).Checked;
         if (VividRibbonCommands.MdxQueryPaneToggleCommand.CanExecute(visible))
         {
            VividRibbonCommands.MdxQueryPaneToggleCommand.Execute(visible);
         }
      }

      private void pivotTableEditorToggle_Click(object sender, RibbonControlEventArgs e)
      {
         bool visible = ((RibbonToggleButton)sender).Checked;
         if (VividRibbonCommands.PivotTableEditorPaneToggleCommand.CanExecute(visible))
         {
            VividRibbonCommands.PivotTableEditorPaneToggleCommand.Execute(visible);
         }
      }

      private void publishToggle_Click(object sender, RibbonControlEventArgs e)
      {
         bool visible = ((RibbonToggleButton)sender).Checked;
         if (VividRibbonCommands.PublishPaneToggleCommand.CanExecute(visible))
         {
            VividRibbonCommands.PublishPaneToggleCommand.Execute(visible);
         }
      }

      private void administrationToggle_Click(object sender, RibbonControlEventArgs e)
      {
         bool visible = ((RibbonToggleButton)sender).Checked;
         if (VividRibbonCommands.AdministrationPaneToggleCommand.CanExecute(visible))
         {
            VividRibbonCommands.AdministrationPaneToggleCommand.Execute(visible);
         }
      }

      private void membershipToggleButton_Click(object sender, RibbonControlEventArgs e)
      {
         bool visible = ((RibbonToggleButton)sender).Checked;
         if (VividRibbonCommands.MembershipPaneToggleCommand.CanExecute(visible))
         {
            VividRibbonCommands.MembershipPaneToggleCommand.Execute(visible);
         }
      }

      private void taskQueueToggleButton_Click(object sender, RibbonControlEventArgs e)
      {
         bool visible = ((RibbonToggleButton)sender).Checked;
         if (VividRibbonCommands.TaskQueuePaneToggleCommand.CanExecute(visible))
         {
            VividRibbonCommands.TaskQueuePaneToggleCommand.Execute(visible);
         }
      }

      private void commentPaneToggleButton_Click(object sender, RibbonControlEventArgs e)
      {
         bool visible = ((RibbonToggleButton)sender).Checked;
         if (VividRibbonCommands.CommentPaneToggleCommand.CanExecute(visible))
         {
            VividRibbonCommands.CommentPaneToggleCommand.Execute(visible);
         }
      }

      private void PteRestoreToggleButton_Click(object sender, RibbonControlEventArgs e)
      {
         // This toggle passes the opposite of its Checked state. Checking the button sends false
         // to PteRestoreToggleCommand, and unchecking it sends true.
         bool visible = !((RibbonToggleButton)sender).Checked;
         if (VividRibbonCommands.PteRestoreToggleCommand.CanExecute(visible))
         {
            VividRibbonCommands.PteRestoreToggleCommand.Execute(visible);
         }
      }

      private System.Drawing.Image ErrorIcon
      {
         get
         {
            // The image is loaded from the add-in's packed resources on first access, converted
            // from a WPF bitmap source to a System.Drawing image by the Utility helper, and then
            // cached in _errorIcon.
            if (_errorIcon == null)
            {
               BitmapImage bitmapImage = new BitmapImage(new Uri("pack://application:,,,/Vivid;component/images/Symbol White Error.png"));
               _errorIcon = Utility.Helper.MakeNet2PngFromWpfBitmapSource(bitmapImage);
            }

            return _errorIcon;
         }
      }

      /// <summary>
      /// Enable vivid service buttons.
      /// </summary>
      public void EnableVividServiceButtons()
      {
         // Reports, publish and membership are enabled together, and their tooltips are set to
         // describe what each does. DisableVividServiceButtons reverses exactly these three
         // controls.
         this.ReportsButton.Enabled = true;
         this.ReportsButton.ScreenTip = "Browse Server Reports";
         this.ReportsButton.SuperTip = "Provides a list of all published reports on the server and allows a report query to be imported into the current worksheet.";
         this.PublishToggle.Enabled = true;
         this.PublishToggle.ScreenTip = "Publish Report To Server";
         this.PublishToggle.SuperTip = "You will be prompted to enter a report title and description.  Then the report query will be sent to the server for others to pull down and modify.";
         this.MembershipToggleButton.Enabled = true;
         this.MembershipToggleButton.ScreenTip = "Role/Organization Memberships";
         this.MembershipToggleButton.SuperTip = "Lists the roles and organizations you are a member of, from the Vivid Service.";
      }

      /// <summary>
      /// Disable Vivid service buttons.
      /// </summary>
      public void DisableVividServiceButtons()
      {
         // The buttons stay visible but disabled, and their tooltips explain that the service is
         // not enabled.
         this.ReportsButton.Enabled = false;
         this.ReportsButton.ScreenTip = "Vivid Service Not Enabled";
         this.ReportsButton.SuperTip = "Vivid service not enabled.  When enabled, provides a list of all published reports on the server and allows a report query to be imported into the current worksheet.";
         this.PublishToggle.Enabled = false;
         this.PublishToggle.ScreenTip = "Vivid Service Not Enabled";
         this.PublishToggle.SuperTip = "Vivid service not enabled. When enabled, this toggle will prompt to enter a report title and description.  Then the report query will be sent to the server for others to pull down and modify.";
         this.MembershipToggleButton.Enabled = false;
         this.MembershipToggleButton.ScreenTip = "Vivid Service Not Enabled";
         this.MembershipToggleButton.SuperTip = "Vivid service not enabled. When enabled, this toggle will display the roles and organizations the current user is a member of.";
      }

      /// <summary>
      /// Converts entities from one type to another.
      /// </summary>
      /// <typeparam name="TSource">The source type.</typeparam>
      /// <typeparam name="TTarget">The target type.</typeparam>
      /// <param name="sourceList">The source list.</param>
      /// <returns>The converted list.</returns>
      private static List<TTarget> ConvertList<TSource, TTarget>(IList<TSource> sourceList) where TSource : TTarget
      {
         // The constraint TSource : TTarget makes each Add an implicit upcast into a new list. The
         // source list itself is not changed.
         List<TTarget> convertedList = new List<TTarget>();

         foreach (var entity in sourceList)
         {
            convertedList.Add(entity);
         }

         return convertedList;
      }

      private void helpButton_Click(object sender, RibbonControlEventArgs e)
      {
         if (VividRibbonCommands.HelpCommand.CanExecute(null))
         {
            VividRibbonCommands.HelpCommand.Execute(null);
         }
      }

      private void addCommentButton_Click(object sender, RibbonControlEventArgs e)
      {
         // When the command refuses, the user sees the reason given by its WhyNot property instead
         // of a silent no-op.
         if (VividRibbonCommands.AddCommentCommand.CanExecute(null))
         {
            VividRibbonCommands.AddCommentCommand.Execute(null);
         }
         else
         {
            MessageBox.Show("Can't add comment due to: " + VividRibbonCommands.AddCommentCommand.WhyNot);
         }
      }

      private void aboutButton_Click(object sender, RibbonControlEventArgs e)
      {
         if (VividRibbonCommands.AboutVividCommand.CanExecute(null))
         {
            VividRibbonCommands.AboutVividCommand.Execute(null);
         }
      }

      private void addGeoVis_Click(object sender, RibbonControlEventArgs e)
      {
         if (VividRibbonCommands.AddGeoVizCommand.CanExecute(null))
         {
            VividRibbonCommands.AddGeoVizCommand.Execute(null);
         }
      }

      private void AddDisplayFolderButton_Click(object sender, RibbonControlEventArgs e)
      {
         // This handler calls the cube cache's AddDisplayFolderCommand directly with the ribbon
         // control as parameter. It does not call CanExecute first.
         var cubeCache = VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache;
         cubeCache.AddDisplayFolderCommand.Execute(sender);
      }

      private void DeleteItemButton_Click(object sender, RibbonControlEventArgs e)
      {
         // Delete and restore run only when the whole chain from the add-in to the cube cache
         // exists. They operate on the cache's own multiple-item selection and pass no parameter.
         if (VividGlobals.VividAddIn.ContextManager != null &&
            VividGlobals.VividAddIn.ContextManager.CurrentContext != null &&
            VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable != null &&
            VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache != null)
         {
            VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache.DeleteMultipleCacheItemsCommand.Execute(null);
         }
      }

      private void EditItemButton_Click(object sender, RibbonControlEventArgs e)
      {
         if (VividRibbonCommands.EditItemCommand.CanExecute(null))
         {
            VividRibbonCommands.EditItemCommand.Execute(null);
         }
      }

      private void RestoreItemButton_Click(object sender, RibbonControlEventArgs e)
      {
         if (VividGlobals.VividAddIn.ContextManager != null &&
            VividGlobals.VividAddIn.ContextManager.CurrentContext != null &&
            VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable != null &&
            VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache != null)
         {
            VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache.RestoreMultipleCacheItemsCommand.Execute(null);
         }
      }

      private void AddItemSplitButton_Click(object sender, RibbonControlEventArgs e)
      {
         if (VividGlobals.VividAddIn.ContextManager != null &&
            VividGlobals.VividAddIn.ContextManager.CurrentContext != null &&
            VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable != null &&
            VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache != null)
         {
            var selectedItem = VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache.SelectedItem;
            // For a selected display folder, the action depends on which tree owns it: the
            // dimension selection adds a named set, the measure selection adds a calculation, and
            // anything else adds a nested display folder.
            if (selectedItem is Ixvatro.Vivid.ViewModel.DisplayFolderCacheViewModel)
            {
               if (selectedItem == VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache.SelectedDimensionItem)
               {
                  VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache.AddNamedSet();
               }
               else if (selectedItem == VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache.SelectedMeasureItem)
               {
                  VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache.AddCalculation();
               }
               else
               {
                  VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache.AddDisplayFolder();
               }
            }
            else if (selectedItem is Ixvatro.Vivid.ViewModel.DimensionItemCacheViewModel)
            {
               VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache.AddNamedSet();
            }
            else if (selectedItem is Ixvatro.Vivid.ViewModel.MeasureCacheViewModel)
            {
              VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache.AddCalculation();
            }
         }
      }

      private void AddNamedSetButton_Click(object sender, RibbonControlEventArgs e)
      {
         // Adds a named set only when the selection is a dimension item.
         // AddCalculatedMeasureButton_Click applies the same check for measures.
         var selectedItem = VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache.SelectedItem;
         if (selectedItem is Ixvatro.Vivid.ViewModel.DimensionItemCacheViewModel)
         {
            VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache.AddNamedSet();
         }
      }

      private void AddCalculatedMeasureButton_Click(object sender, RibbonControlEventArgs e)
      {
         var selectedItem = VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache.SelectedItem;
         if (selectedItem is Ixvatro.Vivid.ViewModel.MeasureCacheViewModel)
         {
            VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache.AddCalculation();
         }
      }

      private void SettingsButton_Click(object sender, RibbonControlEventArgs e)
      {
         if (VividRibbonCommands.LaunchUserConfigCommand.CanExecute(sender))
         {
            VividRibbonCommands.LaunchUserConfigCommand.Execute(sender);
         }
      }

      private void RefreshPivotTableButton_Click(object sender, RibbonControlEventArgs e)
      {
         var pivotTableManager = VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable;

         // The cube is reloaded from the server first, and only then are the dimension and measure
         // change notifications raised, so bound views rebuild from the refreshed data.
         pivotTableManager.LoadCubeFromServerAndSync();
         pivotTableManager.CubeCache.ChangeNotifyDimensions();
         pivotTableManager.CubeCache.ChangeNotifyMeasures();
      }

      private void PowerPivotCleanse_Click(object sender, RibbonControlEventArgs e)
      {
         // Runs PowerPivotCleanser.Cleanse on the active workbook and ignores its return value.
         // PublishAndCloseButton_Click does the same.
         Ixvatro.Vivid.InMemory.PowerPivotCleanser.Cleanse(VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook);
      }
      private void PublishAndCloseButton_Click(object sender, RibbonControlEventArgs e)
      {
         Ixvatro.Vivid.InMemory.PowerPivotCleanser.Cleanse(VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook);
      }

      private void PublishAndReopen_Click(object sender, RibbonControlEventArgs e)
      {
         // Cleanse returns a file name, and that file is then opened as a workbook in the running
         // Excel application.
         var fileName = Ixvatro.Vivid.InMemory.PowerPivotCleanser.Cleanse(VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook);

         VividGlobals.VividAddIn.ApplicationInterface.Workbooks.Open(fileName);
      }
      private void PublishHelpButton_Click(object sender, RibbonControlEventArgs e)
      {
         // Opens the help topic that covers PowerPivot publishing.
         VividHelpSystem.ShowContextSensitiveHelp("PowerPivotSupport.html");
      }

      private void GettingStartedVideoButton_Click(object sender, RibbonControlEventArgs e)
      {
         try
         {
            // Any failure while starting the video is logged through Helper.LogError and is not
            // shown to the user.
            Helper.StartupVideo("Getting Started", "Short video to help you get started using Vivid.", "Uncheck to stop running video at Excel startup.", new Uri("http://videos.example/vivid/GettingStartedVideo.mp4"), true);
         }
         catch (Exception ex)
         {
            Helper.LogError(ex);
         }
      }

      /// <summary>
      /// Releases unmanaged and - optionally - managed resources
      /// </summary>
      /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
      protected override void Dispose(bool disposing)
      {
         // The designer container is released only on an explicit dispose. The base ribbon cleanup
         // runs in both cases.
         if (disposing && (this.components != null))
         {
            this.components.Dispose();
         }

         base.Dispose(disposing);
      }
   }
}
