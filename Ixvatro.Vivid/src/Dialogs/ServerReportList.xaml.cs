/*
 * Dialog that lists the server's reports in a tree, narrows them by a search box, and opens or
 * deletes the chosen one. The constructor pulls the report collection from the default service
 * connector and attaches a filter to its default collection view; each keystroke in the search box
 * refreshes that view. Load and Delete accept either a Report or a NestedReports entry, which they
 * reduce to its MainReport. Closing is signalled only through the Finished event, raised after a
 * load, after a successful delete, or on Cancel.
 */
namespace Ixvatro.Vivid.Dialogs
{
    using System.Windows.Controls;
    using System;
    using System.Windows;
    using Ixvatro.Vivid.DataContracts;
    using System.Windows.Input;
    using System.ComponentModel;
    using System.Globalization;
    using System.Windows.Data;
    using System.Linq;
    using System.ServiceModel;
    using global::Vivid.VividService;
using System.IO.Packaging;

    /// <summary>
    /// Interaction logic for ServerReportList.xaml
    /// </summary>
    public partial class ServerReportList : IFinishable, IContextSensitiveHelpProvider
    {
        public static RoutedUICommand CancelCommand
        {
            get { return _cancelCommand; }
        }
        /// <summary>
        /// Bound to the Cancel button in markup; executing it only raises Finished.
        /// </summary>
        private static RoutedUICommand _cancelCommand = new RoutedUICommand("Cancel", "_cancelCommand", typeof(UserConfig));
 
        private void OnCancel(object sender, ExecutedRoutedEventArgs e)
        {
            OnFinished();
        }
        #region Constructors

        public ServerReportCollection ServerReports { get; private set; }
        /// <summary>
        /// When the default connector is offline the control is built empty: ServerReports stays
        /// null, and neither the filter nor the F1 parameter is set.
        /// </summary>
        public ServerReportList(ContextManager contextManager)
        {
            try
            {
                _contextManager = contextManager;

                if (_contextManager.DefaultServiceConnector.Connected == false)
                {
                    this.InitializeComponent();
                    return;
                }
                // Assigned before InitializeComponent because the auto-property raises no change
                // notice, so the TreeView binding must find the collection already in place.
                ServerReports = _contextManager.DefaultServiceConnector.SyncReportsWithServer();

                this.InitializeComponent();
                // F1KeyBinding only exists after InitializeComponent, so this has to follow it.
                this.F1KeyBinding.CommandParameter = this.DocumentationPath;
                ICollectionView filteredView = CollectionViewSource.GetDefaultView(ServerReports);

                // The filter reads the search text live each time the view is refreshed rather
                // than capturing it once.
                filteredView.Filter = obj =>
                    {
                        string filter = searchTextBox.Text;
                        if (string.IsNullOrEmpty(filter))
                            return true;

                        // Items that are not a Report, such as NestedReports entries, are hidden
                        // whenever the search text is non-empty.
                        Report item = obj as Report;
                        if (item == null)
                            return false;
                        
                        // Case-insensitive substring test on title, description and author name;
                        // for example, "sales" finds "Quarterly Sales" at index 10, which is above
                        // -1, so the item is kept.
                        int titleMatch = item.Title.IndexOf(filter, 0, StringComparison.OrdinalIgnoreCase);
                        int descriptionMatch = item.Description.IndexOf(filter, 0, StringComparison.OrdinalIgnoreCase);
                        int authorMatch = item.Author.FullName.IndexOf(filter, 0, StringComparison.OrdinalIgnoreCase);

                        return (titleMatch > -1 || descriptionMatch > -1 || authorMatch > -1);
                    };

                // Without this refresh the view would keep the result of the last filter pass as
                // the user types.
                searchTextBox.TextChanged += (s, e) => filteredView.Refresh();
            }
            catch (FaultException ex)
            {
                // Shows the inner exception's message when one exists, since that usually carries
                // the service-side detail.
                string message = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                MessageBox.Show(String.Format(CultureInfo.CurrentCulture, "Error in Vivid Service: {0}", message), "Vivid Service Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format(CultureInfo.CurrentCulture, "Error loading server reports: {0}", ex.Message), "Vivid Service Error", MessageBoxButton.OK, MessageBoxImage.Error);


            }
        }

        
        /// <summary>
        /// Opens through the add-in's global ContextManager; Finished is raised even when nothing
        /// is selected.
        /// </summary>
        private void LoadButton_Click(object sender, RoutedEventArgs e)
        {
            Report report = reportList.SelectedItem as Report;

            if (report != null)
            {
                  VividGlobals.VividAddIn.ContextManager.OpenReportById(report.ReportID);
            }
            else
            {
                NestedReports nestedReports = reportList.SelectedItem as NestedReports;
                if (nestedReports != null)
                {
                    VividGlobals.VividAddIn.ContextManager.OpenReportById(nestedReports.MainReport.ReportID);
                }
                
            }

            OnFinished();
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button == null)
                return;

            // The Delete button sits inside the item's DataTemplate, so its DataContext is the
            // Report or NestedReports entry for that row.
            Report theReport = button.DataContext as Report;

            if (theReport == null)
            {
                NestedReports nestedReports = button.DataContext as NestedReports;
                if (nestedReports != null)
                {
                    theReport = nestedReports.MainReport;
                }
            }

            if (theReport == null)
            {
                System.Windows.Forms.MessageBox.Show("Can't get handle to report.  Please let reportadmin@company.example know the name of the report you are trying to delete.");
                return;
            }

            // Deletion uses a new ServiceConnector, while the refresh afterwards goes through the
            // current context's connector.
            ServiceConnector serviceConnector = new ServiceConnector();
            if (serviceConnector.DeleteReport(theReport))
            {
                // Update the list of reports from the server
                _contextManager.CurrentContext.ServiceConnector.Sync();

                System.Windows.Forms.MessageBox.Show("Reported deleted from server.");
                // The dialog closes only on success; on failure it stays open so the user can try
                // again.
                OnFinished();
            }
            else
                System.Windows.Forms.MessageBox.Show("Error deleting report from server.");
        }


        #endregion

        public event EventHandler Finished;
        /// <summary>
        /// Raises Finished with empty arguments; nothing happens when no handler is attached.
        /// </summary>
        public void OnFinished()
        {
            if (Finished != null) { Finished(this, new EventArgs()); }
        }

        #region Private Variables

        private ContextManager _contextManager;

        #endregion

        #region IContextSensitiveHelpProvider Members

        /// <summary>
        /// Help page name passed as the F1 command parameter in the constructor.
        /// </summary>
        public string DocumentationPath
        {
            get { return "RetrievingReportsFromTheVividServer.html"; }
        }

        #endregion
    }
}
