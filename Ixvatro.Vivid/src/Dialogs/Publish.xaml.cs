/*
 * Drives a panel that publishes the active workbook as a report. ReloadCurrentReport copies the
 * context's report into the title, description and the tag, role and organization selections.
 * prepareReport copies them back after saving and serializing the workbook. Publish_Click first
 * stores comments newer than the last publish in the workbook, then creates or updates the report
 * through a new ServiceConnector; Delete_Click removes it. After a successful server call the
 * context's connector is synced and the fields are reloaded from the report held by the context
 * manager. The constructor subscribes to context changes, and each change reloads the fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Markup;
using Ixvatro.ReportInterface;
using Ixvatro.Vivid.Comments;
using VividGlobals = Ixvatro.Vivid.VividGlobals;
using Helper = Ixvatro.Vivid.Utility.Helper;
using Ixvatro.Excel.ExcelDataStore;
using Ixvatro.Vivid.DataContracts;
using Ixvatro.Vivid;
using System.Windows;

namespace Ixvatro.Vivid.Dialogs
{
    /// <summary>
    /// Interaction logic for Publish.xaml
    /// </summary>
    public partial class Publish : UserControl, INotifyPropertyChanged, IContextSensitiveHelpProvider
    {
        /// <summary>
        /// Set true by every reload that finds a report; prepareReport stamps CreatedDate only
        /// while it is still false.
        /// </summary>
        bool _existingReport;
        ContextManager _contextManager;

        /// <summary>
        /// Help page name; the constructor hands it to the F1 key binding as its command parameter.
        /// </summary>
        public string DocumentationPath
        {
            get
            {
                return @"PublishingReportsToTheServer.html";
            }
        }

        /// <summary>
        /// Asks the default service connector for the signed-in user; gives null both when there is
        /// no default connector and when the call throws, so a caller cannot tell the two apart.
        /// </summary>
        private User CurrentUser
        {
            get
            {
                User rv;
                if (_contextManager.DefaultServiceConnector != null)
                {
                    try
                    {
                        rv = _contextManager.DefaultServiceConnector.GetMe();
                    }
                    catch (Exception)
                    {
                        rv = null;
                    }
                }
                else
                {
                    return null;
                }

                return rv;
            }
        }

        public bool IsReportUserUpdatable
        {
            get
            {
                // A missing manager, context or report gives false rather than throwing.
                if (_contextManager == null || _contextManager.CurrentContext == null || _contextManager.CurrentContext.Report == null)
                {
                    return false;
                }

                Report report = _contextManager.CurrentContext.Report;

                // True only for a report that came from the server and has an author;
                // ReloadCurrentReport raises PropertyChanged for it so bindings re-read it.
                return report.IsLoadedFromServer && report.Author != null;
            }
        }

        public ContextManager ContextManager
        {
            get { return _contextManager; }
            set { _contextManager = value; }
        }

        public Publish(ContextManager contextManager)
        {
            _contextManager = contextManager;
            contextManager.CurrentContextChanged += contextManager_CurrentContextChanged;
            InitializeComponent();

            this.F1KeyBinding.CommandParameter = this.DocumentationPath;

            // Runs after InitializeComponent because it writes into the named controls that the
            // call creates.
            ReloadCurrentReport();
        }

        void contextManager_CurrentContextChanged(object sender, EventArgs e)
        {
            // For a report not yet on the server, selects Create so the next publish takes the
            // create path.
            if (_contextManager.CurrentContext.Report != null && !_contextManager.CurrentContext.Report.IsLoadedFromServer)
            {
                this.Create.IsChecked = true;
            }
            ReloadCurrentReport();
        }

        private void ReloadCurrentReport()
        {
            if (_contextManager == null || _contextManager.CurrentContext == null || _contextManager.CurrentContext.Report == null)
            {
                return;
            }

            // Marks the report as existing so prepareReport keeps its CreatedDate instead of
            // stamping a new one.
            _existingReport = true;

            titleEdit.Text = _contextManager.CurrentContext.Report.Title;
            descEdit.Text = _contextManager.CurrentContext.Report.Description;


            // Each selection is cleared before refilling so choices from a previous context or
            // unsaved edits do not linger.
            tagList.SelectedItems.Clear();
            foreach (Tag tag in _contextManager.CurrentContext.Report.Tags)
            {
                tagList.SelectedItems.Add(tag);
            }

            roleList.SelectedItems.Clear();
            foreach (Role role in _contextManager.CurrentContext.Report.Roles)
            {
                roleList.SelectedItems.Add(role);
            }

            orgList.SelectedItems.Clear();
            foreach (Organization organization in _contextManager.CurrentContext.Report.Organizations)
            {
                orgList.SelectedItems.Add(organization);
            }
            this.OnPropertyChanged("IsReportUserUpdatable");
        }

        /// <summary>
        /// Copies workbook comments dated after the last recorded publish into service objects.
        /// Example: with CurrentPublished at 10:00, a comment at 10:05 is included and one at
        /// exactly 10:00 is not, because the comparison is strict. A workbook without comment roots
        /// yields an empty list, and a comment whose read throws is skipped silently.
        /// </summary>
        private static List<CommentForService> MakeCommentForServiceList()
        {
            var rv = new List<CommentForService>();

            Ixvatro.Vivid.Comments.AllCommentRoots commentRoots;
            // Looks up the comment roots of the active workbook; a missing entry is handled by the
            // null check below.
            Ixvatro.Vivid.VividAddIn.WorkbookContext.TryGetValue(Ixvatro.Vivid.VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook, out commentRoots); 

            if (commentRoots != null)
            {
                foreach (var comment in commentRoots)
                {
                    try
                    {
                        if (comment.CommentDateTime > commentRoots.CurrentPublished)
                        {
                            var cfs = new CommentForService()
                            {
                                CommentAuthorDomain = comment.CommentAuthorDomain,
                                CommentAuthorName = comment.CommentAuthorName,
                                CommentDateTime = comment.CommentDateTime,
                                CommentText = comment.CommentText
                            };
                            rv.Add(cfs);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

            }

            return rv;
        }

        private void Publish_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Coments...
            var commentsList = MakeCommentForServiceList();
            // Runs before prepareReport moves CurrentPublished to now, so the cutoff is the
            // previous publish time; the list is stored in the workbook under the
            // CommentForService namespace before prepareReport saves it.
            Ixvatro.Excel.ExcelDataStore.ExcelDataStore.SaveObjectToExcelWorkbook(commentsList, CommentForService.CommentForServiceNamespace, VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook);


            // A fresh connector makes the server call; the context's own connector is only synced
            // afterwards.
            var serviceCon = new ServiceConnector();

            // Update is tested before Create; with neither checked no server call is made, but the
            // sync, reload and success message below still run.
            if (Update.IsChecked == true)
            {
                bool purge = false;
                if (PurgeCheckBox.IsChecked == true)
                {
                    purge = true;
                }

                // The purge check box decides the second argument of UpdateReport.
                var updateReport = prepareReport();
                if (updateReport == null)
                {
                    return;
                }

                if (!serviceCon.UpdateReport(updateReport, purge))
                {
                    RevertPublishTime();
                    // The Excel window owns the message box, and its handle is released once the
                    // box closes.
                    var window = Helper.GetExcelWindow();
                    System.Windows.Forms.MessageBox.Show(window, "Report failed to update.  Please check your network connection.");
                    window.ReleaseHandle();
                    return;
                }
            }
            else if (Create.IsChecked == true)
            {
                var report = prepareReport();

                if (report == null)
                {
                    var window = Helper.GetExcelWindow();
                    System.Windows.Forms.MessageBox.Show(window, "Report generation required for publication failed.  Please contact your Vivid administrator.");
                    window.ReleaseHandle();
                    return;
                }

                if (serviceCon.PublishReport(report))
                {

                    // With the flag set, the reload below can turn IsReportUserUpdatable true,
                    // since prepareReport has filled in the author.
                    _contextManager.CurrentContext.Report.IsLoadedFromServer = true;
                }
                else
                {
                    var window = Helper.GetExcelWindow();
                    RevertPublishTime();
                    System.Windows.Forms.MessageBox.Show(window, "Report failed to publish.  Please check your network connection.");
                    window.ReleaseHandle();
                    return;
                }
            }

            // Syncs the context's connector with the server before the fields are reloaded from
            // the report.
            _contextManager.CurrentContext.ServiceConnector.Sync();
            ReloadCurrentReport();

            var excelWindow = Helper.GetExcelWindow();
            System.Windows.Forms.MessageBox.Show(excelWindow, "Report has been published to server.");
            excelWindow.ReleaseHandle();
        }

        private void Delete_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ServiceConnector serviceCon = new ServiceConnector();

            // prepareReport runs here too, so a delete also validates the title, shifts the
            // publish times, saves the workbook and copies the panel fields into the report before
            // the call.
            Report report = prepareReport();
            if (report == null)
            {
                return;
            }

            if (serviceCon.DeleteReport(report))
            {
                _contextManager.CurrentContext.ServiceConnector.Sync();
                // After a delete the report counts as new: Create is selected and the server flag
                // is cleared before the reload refreshes IsReportUserUpdatable.
                Create.IsChecked = true;
                _contextManager.CurrentContext.Report.IsLoadedFromServer = false;
                ReloadCurrentReport();
            }
            else
            {
                RevertPublishTime();
                System.Windows.Forms.MessageBox.Show("Report failed to delete.  Please check your network connection.");
                return;
            }

            System.Windows.Forms.MessageBox.Show("Report deleted from server.");
        }

        private static void RevertPublishTime()
        {
            Workbook workbook = VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook;
            if (workbook != null)
            {
                VividAddIn.WorkbookContext[workbook].CurrentPublished = VividAddIn.WorkbookContext[workbook].OldPublished;
            }
        }

        private void Reset_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ReloadCurrentReport();
        }

        /// <summary>
        /// Returns true once the workbook is saved; a workbook already marked saved returns true at
        /// once. One with no path goes straight to a Save As prompt. One with a path is first saved
        /// in place, and only if that throws is the user prompted. Each prompt repeats until SaveAs
        /// succeeds, while cancelling (a null name) or a failing prompt returns false.
        /// </summary>
        private static bool EnsureWorkbookSaved(Workbook workbook)
        {
            bool conflicting = true;
            if (!workbook.Saved)
            {
                if (string.IsNullOrEmpty(workbook.Path))
                {

                    // A SaveAs exception leaves conflicting true, so the user is asked for another
                    // name.
                    while (conflicting)
                    {
                        string filename;
                        try
                        {
                            // The filter string holds display text, then the extension patterns
                            // after the comma.
                            filename = (string)VividGlobals.VividAddIn.ApplicationInterface.GetSaveAsFileName(workbook.Name, @"Excel workbook (*.xlsx;*.xlsm), *.xlsx;*.xlsm");
                        }
                        catch (Exception)
                        {
                            return false;
                        }

                        if (filename == null)
                        {
                            return false;
                        }

                        try
                        {
                            workbook.SaveAs(filename, null, null, null, null, null, SaveAsAccessMode.Exclusive, null, null, null, null, null);
                            conflicting = false;
                        }
                        catch (Exception)
                        { 
                        }
                    }
                }
                else
                {
                    try
                    {
                        // The first attempt passes no file name; if it throws, the same prompt
                        // loop as in the no-path case takes over.
                        workbook.SaveAs(null, null, null, null, null, null, SaveAsAccessMode.Exclusive, null, null, null, null, null);
                        return true;
                    }
                    catch (Exception)
                    {
                    }

                    while (conflicting)
                    {
                        string filename;
                        try
                        {
                            filename = (string)VividGlobals.VividAddIn.ApplicationInterface.GetSaveAsFileName(workbook.Name, @"Excel workbook (*.xlsx;*.xlsm), *.xlsx;*.xlsm");
                        }
                        catch (Exception)
                        {
                            return false;
                        }

                        if (filename == null)
                        {
                            return false;
                        }

                        try
                        {
                            workbook.SaveAs(filename, null, null, null, null, null, SaveAsAccessMode.Exclusive, null, null, null, null, null);
                            conflicting = false;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Stops with a message and null for a blank or whitespace-only title or no active
        /// workbook, before any state changes. Otherwise it stamps the publish times, saves the
        /// workbook and writes the serialized workbook and panel fields into the context's report.
        /// It returns that same object, not a copy, so the report held by the context is changed
        /// even if the server call later fails.
        /// </summary>
        private Report prepareReport()
        {
            if (string.IsNullOrEmpty(titleEdit.Text.Trim()))
            {
                System.Windows.Forms.MessageBox.Show("Report must have a title");
                return null;
            }

            Ixvatro.ReportInterface.Workbook workbook = VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook;
            if (workbook == null)
            {
                System.Windows.Forms.MessageBox.Show("We could not publish your report because you do not have a publishable workbook open.", "Publish Failure", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return null;
            }

            // Set the current / old published time for this workbook.
            var previousOldPublished = VividAddIn.WorkbookContext[workbook].OldPublished;
            VividAddIn.WorkbookContext[workbook].OldPublished = VividAddIn.WorkbookContext[workbook].CurrentPublished;
            // The times shift before the save and are put back when the save fails and null is
            // returned.
            VividAddIn.WorkbookContext[workbook].CurrentPublished = DateTime.Now;

            // Make certain that our workbook is properly saved prior to attempt to push it up to the server.
            if (!EnsureWorkbookSaved(workbook))
            {
                VividAddIn.WorkbookContext[workbook].CurrentPublished = VividAddIn.WorkbookContext[workbook].OldPublished;
                VividAddIn.WorkbookContext[workbook].OldPublished = previousOldPublished;
                System.Windows.Forms.MessageBox.Show("Unable to properly save the workbook on this computer.  Please contact your Vivid administrator.");
                return null;
            }
            
            ServiceConnector serviceCon = new ServiceConnector();
            // Serialization happens only after EnsureWorkbookSaved has returned true.
            _contextManager.CurrentContext.Report.Serialization = SerialCube.Serialize(_contextManager.CurrentContext.Workbook, false);
            // The title is stored untrimmed; only the check above trims it.
            _contextManager.CurrentContext.Report.Title = titleEdit.Text;
            _contextManager.CurrentContext.Report.Description = descEdit.Text;
            // The author is refreshed on every prepare to the user reported by a fresh connector.
            _contextManager.CurrentContext.Report.Author = serviceCon.GetMe();
            if (!_existingReport)
            {
                _contextManager.CurrentContext.Report.CreatedDate = DateTime.Now;
            }

            _contextManager.CurrentContext.Report.LastModifiedDate = DateTime.Now;
            // Each collection is cleared and refilled from the list selections, so deselected
            // items leave the report.
            _contextManager.CurrentContext.Report.Organizations.Clear();
            foreach (Organization organization in orgList.SelectedItems)
            {
                _contextManager.CurrentContext.Report.Organizations.Add(organization);
            }
            _contextManager.CurrentContext.Report.Roles.Clear();
            foreach (Role role in roleList.SelectedItems)
            {
                _contextManager.CurrentContext.Report.Roles.Add(role);
            }

            _contextManager.CurrentContext.Report.Tags.Clear();
            foreach (Tag tag in tagList.SelectedItems)
            {
                _contextManager.CurrentContext.Report.Tags.Add(tag);
            }

            return _contextManager.CurrentContext.Report;
        }

        /// <summary>
        /// Empty text is ignored; otherwise the tag joins the context connector's tag list and
        /// Update pushes it, and the box is cleared only after Update returns.
        /// </summary>
        private void AddNewTagText_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Tag t = new Tag();
            t.Name = newTagText.Text;

            if (string.IsNullOrEmpty(t.Name))
            {
                return;
            }

            _contextManager.CurrentContext.ServiceConnector.Tags.Add(t);
            _contextManager.CurrentContext.ServiceConnector.Update();
            newTagText.Text = string.Empty;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// ReloadCurrentReport uses this to announce IsReportUserUpdatable.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
