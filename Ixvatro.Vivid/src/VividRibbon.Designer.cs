/*
 * The designer half of the Vivid ribbon: InitializeComponent creates every control declared in
 * VividRibbon.cs through the ribbon factory, gives it its name and label, places it in its group,
 * split button or menu on the Vivid tab, and wires it to its handler. CalculationsToggle has no
 * handler and is not shown. The controls that act on the current pivot table start disabled. The
 * report menus fill themselves when opened, and the search restarts when its terms or scope change.
 */
namespace Ixvatro.Vivid
{
   using Microsoft.Office.Tools.Ribbon;

   public partial class VividRibbon
   {
      #region Component Designer generated code

      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         RibbonTab vividTab = this.Factory.CreateRibbonTab();
         this.ReportBrowserGroup = this.Factory.CreateRibbonGroup();
         this.ReportsButton = this.Factory.CreateRibbonSplitButton();
         this.BrowseMine = this.Factory.CreateRibbonMenu();
         this.BrowseOrganization = this.Factory.CreateRibbonMenu();
         this.BrowseRole = this.Factory.CreateRibbonMenu();
         this.BrowseTags = this.Factory.CreateRibbonMenu();
         this.PublishToggle = this.Factory.CreateRibbonToggleButton();
         this.MembershipToggleButton = this.Factory.CreateRibbonToggleButton();
         this.AddCommentButton = this.Factory.CreateRibbonButton();
         this.CommentPaneToggleButton = this.Factory.CreateRibbonToggleButton();
         this.SettingsButton = this.Factory.CreateRibbonButton();
         this.SearchGroup = this.Factory.CreateRibbonGroup();
         this.SearchScopeComboBox = this.Factory.CreateRibbonComboBox();
         this.SearchTerms = this.Factory.CreateRibbonEditBox();
         this.SearchResults = this.Factory.CreateRibbonMenu();
         this.PerspectiveGroup = this.Factory.CreateRibbonGroup();
         this.PivotTableEditorToggle = this.Factory.CreateRibbonToggleButton();
         this.AddItemSplitButton = this.Factory.CreateRibbonSplitButton();
         this.AddCalculatedMeasureButton = this.Factory.CreateRibbonButton();
         this.AddNamedSetButton = this.Factory.CreateRibbonButton();
         this.AddDisplayFolderButton = this.Factory.CreateRibbonButton();
         this.EditItemButton = this.Factory.CreateRibbonButton();
         this.DeleteItemButton = this.Factory.CreateRibbonButton();
         this.RestoreItemButton = this.Factory.CreateRibbonButton();
         this.PteRestoreToggleButton = this.Factory.CreateRibbonToggleButton();
         this.AdvancedGroup = this.Factory.CreateRibbonGroup();
         this.CalculationsToggle = this.Factory.CreateRibbonToggleButton();
         this.MdxQueryToggle = this.Factory.CreateRibbonToggleButton();
         this.RefreshPivotTableButton = this.Factory.CreateRibbonButton();
         this.TaskQueueToggleButton = this.Factory.CreateRibbonToggleButton();
         this.PowerPivotCleanse = this.Factory.CreateRibbonSplitButton();
         this.PublishAndCloseButton = this.Factory.CreateRibbonButton();
         this.PublishAndReopen = this.Factory.CreateRibbonButton();
         this.PublishHelpButton = this.Factory.CreateRibbonButton();
         this.GeographyGroup = this.Factory.CreateRibbonGroup();
         this.AddGeoControlButton = this.Factory.CreateRibbonButton();
         this.DataMappingEditorToggle = this.Factory.CreateRibbonToggleButton();
         this.AdministrationGroup = this.Factory.CreateRibbonGroup();
         this.AdministrationToggle = this.Factory.CreateRibbonToggleButton();
         this.HelpGroup = this.Factory.CreateRibbonGroup();
         this.HelpButton = this.Factory.CreateRibbonButton();
         this.GettingStartedVideoButton = this.Factory.CreateRibbonButton();
         this.AboutButton = this.Factory.CreateRibbonButton();

         // VividTab
         vividTab.Name = "VividTab";
         vividTab.Label = "Vivid";
         vividTab.Groups.Add(this.ReportBrowserGroup);
         vividTab.Groups.Add(this.SearchGroup);
         vividTab.Groups.Add(this.PerspectiveGroup);
         vividTab.Groups.Add(this.AdvancedGroup);
         vividTab.Groups.Add(this.GeographyGroup);
         vividTab.Groups.Add(this.AdministrationGroup);
         vividTab.Groups.Add(this.HelpGroup);

         // ReportBrowserGroup
         this.ReportBrowserGroup.Name = "ReportBrowserGroup";
         this.ReportBrowserGroup.Label = "Reports";
         this.ReportBrowserGroup.DialogLauncherClick += new RibbonControlEventHandler(this.reportBrowserGroup_DialogLauncherClick);

         // ReportsButton
         this.ReportsButton.Name = "ReportsButton";
         this.ReportsButton.Label = "Reports";
         this.ReportsButton.Click += new RibbonControlEventHandler(this.reportsButton_Click);
         this.ReportBrowserGroup.Items.Add(this.ReportsButton);

         // BrowseMine
         this.BrowseMine.Name = "BrowseMine";
         this.BrowseMine.Label = "My Reports";
         this.BrowseMine.ItemsLoading += new RibbonControlEventHandler(this.browseMine_ItemsLoading);
         this.ReportsButton.Items.Add(this.BrowseMine);

         // BrowseOrganization
         this.BrowseOrganization.Name = "BrowseOrganization";
         this.BrowseOrganization.Label = "By Organization";
         this.BrowseOrganization.ItemsLoading += new RibbonControlEventHandler(this.browseOrganization_ItemsLoading);
         this.ReportsButton.Items.Add(this.BrowseOrganization);

         // BrowseRole
         this.BrowseRole.Name = "BrowseRole";
         this.BrowseRole.Label = "By Role";
         this.BrowseRole.ItemsLoading += new RibbonControlEventHandler(this.browseRole_ItemsLoading);
         this.ReportsButton.Items.Add(this.BrowseRole);

         // BrowseTags
         this.BrowseTags.Name = "BrowseTags";
         this.BrowseTags.Label = "By Tag";
         this.BrowseTags.ItemsLoading += new RibbonControlEventHandler(this.browseTags_ItemsLoading);
         this.ReportsButton.Items.Add(this.BrowseTags);

         // PublishToggle
         this.PublishToggle.Name = "PublishToggle";
         this.PublishToggle.Label = "Publish";
         this.PublishToggle.Click += new RibbonControlEventHandler(this.publishToggle_Click);
         this.ReportBrowserGroup.Items.Add(this.PublishToggle);

         // MembershipToggleButton
         this.MembershipToggleButton.Name = "MembershipToggleButton";
         this.MembershipToggleButton.Label = "Membership";
         this.MembershipToggleButton.Click += new RibbonControlEventHandler(this.membershipToggleButton_Click);
         this.ReportBrowserGroup.Items.Add(this.MembershipToggleButton);

         // AddCommentButton
         this.AddCommentButton.Name = "AddCommentButton";
         this.AddCommentButton.Label = "Add Comment";
         this.AddCommentButton.Click += new RibbonControlEventHandler(this.addCommentButton_Click);
         this.ReportBrowserGroup.Items.Add(this.AddCommentButton);

         // CommentPaneToggleButton
         this.CommentPaneToggleButton.Name = "CommentPaneToggleButton";
         this.CommentPaneToggleButton.Label = "All Comments";
         this.CommentPaneToggleButton.Click += new RibbonControlEventHandler(this.commentPaneToggleButton_Click);
         this.ReportBrowserGroup.Items.Add(this.CommentPaneToggleButton);

         // SettingsButton
         this.SettingsButton.Name = "SettingsButton";
         this.SettingsButton.Label = "Settings";
         this.SettingsButton.Click += new RibbonControlEventHandler(this.SettingsButton_Click);
         this.ReportBrowserGroup.Items.Add(this.SettingsButton);

         // SearchGroup
         this.SearchGroup.Name = "SearchGroup";
         this.SearchGroup.Label = "Search";

         // SearchScopeComboBox
         this.SearchScopeComboBox.Name = "SearchScopeComboBox";
         this.SearchScopeComboBox.Label = "Scope";
         this.SearchScopeComboBox.Enabled = false;
         this.SearchScopeComboBox.TextChanged += new RibbonControlEventHandler(this.PerformSearch);
         this.SearchGroup.Items.Add(this.SearchScopeComboBox);

         // SearchTerms
         this.SearchTerms.Name = "SearchTerms";
         this.SearchTerms.Label = "Search";
         this.SearchTerms.Enabled = false;
         this.SearchTerms.TextChanged += new RibbonControlEventHandler(this.PerformSearch);
         this.SearchGroup.Items.Add(this.SearchTerms);

         // SearchResults
         this.SearchResults.Name = "SearchResults";
         this.SearchResults.Label = "Search Results";
         this.SearchResults.Enabled = false;
         this.SearchGroup.Items.Add(this.SearchResults);

         // PerspectiveGroup
         this.PerspectiveGroup.Name = "PerspectiveGroup";
         this.PerspectiveGroup.Label = "Perspective";

         // PivotTableEditorToggle
         this.PivotTableEditorToggle.Name = "PivotTableEditorToggle";
         this.PivotTableEditorToggle.Label = "Pivot Table Editor";
         this.PivotTableEditorToggle.Enabled = false;
         this.PivotTableEditorToggle.Click += new RibbonControlEventHandler(this.pivotTableEditorToggle_Click);
         this.PerspectiveGroup.Items.Add(this.PivotTableEditorToggle);

         // AddItemSplitButton
         this.AddItemSplitButton.Name = "AddItemSplitButton";
         this.AddItemSplitButton.Label = "Add";
         this.AddItemSplitButton.Enabled = false;
         this.AddItemSplitButton.Click += new RibbonControlEventHandler(this.AddItemSplitButton_Click);
         this.PerspectiveGroup.Items.Add(this.AddItemSplitButton);

         // AddCalculatedMeasureButton
         this.AddCalculatedMeasureButton.Name = "AddCalculatedMeasureButton";
         this.AddCalculatedMeasureButton.Label = "Calculated Measure";
         this.AddCalculatedMeasureButton.Enabled = false;
         this.AddCalculatedMeasureButton.Click += new RibbonControlEventHandler(this.AddCalculatedMeasureButton_Click);
         this.AddItemSplitButton.Items.Add(this.AddCalculatedMeasureButton);

         // AddNamedSetButton
         this.AddNamedSetButton.Name = "AddNamedSetButton";
         this.AddNamedSetButton.Label = "Named Set";
         this.AddNamedSetButton.Enabled = false;
         this.AddNamedSetButton.Click += new RibbonControlEventHandler(this.AddNamedSetButton_Click);
         this.AddItemSplitButton.Items.Add(this.AddNamedSetButton);

         // AddDisplayFolderButton
         this.AddDisplayFolderButton.Name = "AddDisplayFolderButton";
         this.AddDisplayFolderButton.Label = "Display Folder";
         this.AddDisplayFolderButton.Enabled = false;
         this.AddDisplayFolderButton.Click += new RibbonControlEventHandler(this.AddDisplayFolderButton_Click);
         this.AddItemSplitButton.Items.Add(this.AddDisplayFolderButton);

         // EditItemButton
         this.EditItemButton.Name = "EditItemButton";
         this.EditItemButton.Label = "Edit";
         this.EditItemButton.Enabled = false;
         this.EditItemButton.Click += new RibbonControlEventHandler(this.EditItemButton_Click);
         this.PerspectiveGroup.Items.Add(this.EditItemButton);

         // DeleteItemButton
         this.DeleteItemButton.Name = "DeleteItemButton";
         this.DeleteItemButton.Label = "Delete";
         this.DeleteItemButton.Enabled = false;
         this.DeleteItemButton.Click += new RibbonControlEventHandler(this.DeleteItemButton_Click);
         this.PerspectiveGroup.Items.Add(this.DeleteItemButton);

         // RestoreItemButton
         this.RestoreItemButton.Name = "RestoreItemButton";
         this.RestoreItemButton.Label = "Restore";
         this.RestoreItemButton.Enabled = false;
         this.RestoreItemButton.Click += new RibbonControlEventHandler(this.RestoreItemButton_Click);
         this.PerspectiveGroup.Items.Add(this.RestoreItemButton);

         // PteRestoreToggleButton
         this.PteRestoreToggleButton.Name = "PteRestoreToggleButton";
         this.PteRestoreToggleButton.Label = "Show Deleted";
         this.PteRestoreToggleButton.Enabled = false;
         this.PteRestoreToggleButton.Click += new RibbonControlEventHandler(this.PteRestoreToggleButton_Click);
         this.PerspectiveGroup.Items.Add(this.PteRestoreToggleButton);

         // AdvancedGroup
         this.AdvancedGroup.Name = "AdvancedGroup";
         this.AdvancedGroup.Label = "Advanced";

         // CalculationsToggle
         this.CalculationsToggle.Name = "CalculationsToggle";
         this.CalculationsToggle.Label = "Calculations";
         this.CalculationsToggle.Visible = false;
         this.AdvancedGroup.Items.Add(this.CalculationsToggle);

         // MdxQueryToggle
         this.MdxQueryToggle.Name = "MdxQueryToggle";
         this.MdxQueryToggle.Label = "MDX Query";
         this.MdxQueryToggle.Enabled = false;
         this.MdxQueryToggle.Click += new RibbonControlEventHandler(this.mdxQueryToggle_Click);
         this.AdvancedGroup.Items.Add(this.MdxQueryToggle);

         // RefreshPivotTableButton
         this.RefreshPivotTableButton.Name = "RefreshPivotTableButton";
         this.RefreshPivotTableButton.Label = "Refresh Metadata";
         this.RefreshPivotTableButton.Enabled = false;
         this.RefreshPivotTableButton.Click += new RibbonControlEventHandler(this.RefreshPivotTableButton_Click);
         this.AdvancedGroup.Items.Add(this.RefreshPivotTableButton);

         // TaskQueueToggleButton
         this.TaskQueueToggleButton.Name = "TaskQueueToggleButton";
         this.TaskQueueToggleButton.Label = "Task Queue";
         this.TaskQueueToggleButton.Click += new RibbonControlEventHandler(this.taskQueueToggleButton_Click);
         this.AdvancedGroup.Items.Add(this.TaskQueueToggleButton);

         // PowerPivotCleanse
         this.PowerPivotCleanse.Name = "PowerPivotCleanse";
         this.PowerPivotCleanse.Label = "PowerPivot Cleanse";
         this.PowerPivotCleanse.Click += new RibbonControlEventHandler(this.PowerPivotCleanse_Click);
         this.AdvancedGroup.Items.Add(this.PowerPivotCleanse);

         // PublishAndCloseButton
         this.PublishAndCloseButton.Name = "PublishAndCloseButton";
         this.PublishAndCloseButton.Label = "Cleanse and Close";
         this.PublishAndCloseButton.Click += new RibbonControlEventHandler(this.PublishAndCloseButton_Click);
         this.PowerPivotCleanse.Items.Add(this.PublishAndCloseButton);

         // PublishAndReopen
         this.PublishAndReopen.Name = "PublishAndReopen";
         this.PublishAndReopen.Label = "Cleanse and Reopen";
         this.PublishAndReopen.Click += new RibbonControlEventHandler(this.PublishAndReopen_Click);
         this.PowerPivotCleanse.Items.Add(this.PublishAndReopen);

         // PublishHelpButton
         this.PublishHelpButton.Name = "PublishHelpButton";
         this.PublishHelpButton.Label = "PowerPivot Help";
         this.PublishHelpButton.Click += new RibbonControlEventHandler(this.PublishHelpButton_Click);
         this.PowerPivotCleanse.Items.Add(this.PublishHelpButton);

         // GeographyGroup
         this.GeographyGroup.Name = "GeographyGroup";
         this.GeographyGroup.Label = "Geography";

         // AddGeoControlButton
         this.AddGeoControlButton.Name = "AddGeoControlButton";
         this.AddGeoControlButton.Label = "Add Map";
         this.AddGeoControlButton.Enabled = false;
         this.AddGeoControlButton.Click += new RibbonControlEventHandler(this.addGeoVis_Click);
         this.GeographyGroup.Items.Add(this.AddGeoControlButton);

         // DataMappingEditorToggle
         this.DataMappingEditorToggle.Name = "DataMappingEditorToggle";
         this.DataMappingEditorToggle.Label = "Data Mapping Editor";
         this.DataMappingEditorToggle.Click += new RibbonControlEventHandler(this.dataMappingEditorToggle_Click);
         this.GeographyGroup.Items.Add(this.DataMappingEditorToggle);

         // AdministrationGroup
         this.AdministrationGroup.Name = "AdministrationGroup";
         this.AdministrationGroup.Label = "Administration";

         // AdministrationToggle
         this.AdministrationToggle.Name = "AdministrationToggle";
         this.AdministrationToggle.Label = "Administration";
         this.AdministrationToggle.Click += new RibbonControlEventHandler(this.administrationToggle_Click);
         this.AdministrationGroup.Items.Add(this.AdministrationToggle);

         // HelpGroup
         this.HelpGroup.Name = "HelpGroup";
         this.HelpGroup.Label = "Help";

         // HelpButton
         this.HelpButton.Name = "HelpButton";
         this.HelpButton.Label = "Help";
         this.HelpButton.Click += new RibbonControlEventHandler(this.helpButton_Click);
         this.HelpGroup.Items.Add(this.HelpButton);

         // GettingStartedVideoButton
         this.GettingStartedVideoButton.Name = "GettingStartedVideoButton";
         this.GettingStartedVideoButton.Label = "Getting Started";
         this.GettingStartedVideoButton.Click += new RibbonControlEventHandler(this.GettingStartedVideoButton_Click);
         this.HelpGroup.Items.Add(this.GettingStartedVideoButton);

         // AboutButton
         this.AboutButton.Name = "AboutButton";
         this.AboutButton.Label = "About";
         this.AboutButton.Click += new RibbonControlEventHandler(this.aboutButton_Click);
         this.HelpGroup.Items.Add(this.AboutButton);

         // VividRibbon
         this.Tabs.Add(vividTab);
         this.Load += new RibbonUIEventHandler(this.VividRibbon_Load);
      }

      #endregion
   }
}
