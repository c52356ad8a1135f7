/*
 * Wraps a WCF client proxy to the reporting server and keeps local copies of the server's reports,
 * roles, organizations, tags and visualizers. Construction calls ConnectClient, which builds the
 * proxy from the saved endpoint setting and starts DoSynchronization on a BackgroundWorker.
 * DoSynchronization fetches the current user, then Sync replaces each cached collection and raises
 * PropertyChanged for bound views, and the user's capabilities matrix is handed to the
 * CapabilitiesManager. After the first background sync the admin flag is set once, and
 * the admin task pane setup is queued on the UI dispatcher. Every wrapper call sends its failures
 * to HandleClientProxyException, which aborts the proxy, clears the connected flag and reconnects.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Windows.Forms;
using Ixvatro.Vivid.DataContracts;
using Vivid.VividService;

namespace Ixvatro.Vivid
{
    /// <summary>
    /// Vivid ServiceClient. THIS NEEDS A SERVICE REFERENCE IN YOUR EXCEL CLIENT IN ORDER TO COMPILE/WORK:
    /// Right-click your project, select "Add Service Reference...", then put in the URL for your Vivid Server, then press "Go". You can name the refence "Vivid.VividService". 
    /// </summary>
    public class ServiceConnector : INotifyPropertyChanged, IDisposable
    {
        #region Class-level declarations

        /// <summary>
        /// Rebuilt on each ConnectClient; every wrapper and sync call goes through whichever
        /// instance is current, so after a failure later calls use the new proxy.
        /// </summary>
        private VividServiceClient _proxy;
        /// <summary>
        /// Replaced by a new collection on each Sync, so callers should read Reports or
        /// SyncReportsWithServer again rather than keep an earlier instance.
        /// </summary>
        private ServerReportCollection _reports = new ServerReportCollection();
        private ObservableCollection<Role> _roles = new ObservableCollection<Role>();
        private ObservableCollection<Organization> _organizations = new ObservableCollection<Organization>();

        private ServerReportCollection _myReports = new ServerReportCollection();
        private ObservableCollection<Role> _myRoles = new ObservableCollection<Role>();
        private ObservableCollection<Organization> _myOrganizations = new ObservableCollection<Organization>();
        private ObservableCollection<Tag> _tags = new ObservableCollection<Tag>();
        private ObservableCollection<Visualizer> _visualizers = new ObservableCollection<Visualizer>();

        private readonly DateTime _lastSync = DateTime.MinValue;
        /// <summary>
        /// Thirty seconds: Sync fetches only when more time than this has passed since _lastSync.
        /// </summary>
        private readonly TimeSpan _refreshInterval = new TimeSpan(0, 0, 30);

        /// <summary>
        /// Set by a successful Sync and cleared when Refreshed reads it.
        /// </summary>
        private bool _refreshed = false;
        /// <summary>
        /// True only after a server call has succeeded; ConnectClient returning Connected does not
        /// set it.
        /// </summary>
        private bool _connected = false;

        /// <summary>
        /// Runs DoSynchronization off the calling thread; cancellation and progress reporting are
        /// off, so a started sync always runs to its end.
        /// </summary>
        private readonly BackgroundWorker _backgroundSync = new BackgroundWorker();

        /// <summary>
        /// Guards the one-time SetIsAdmin call and gates AttemptToInitializeAdminTaskPane.
        /// </summary>
        private bool _isAdminChecked = false;

        #endregion

        #region Constructors and related methods

        /// <summary>
        /// Constructor
        /// </summary>
        public ServiceConnector()
        {
            _backgroundSync.WorkerSupportsCancellation = false;
            _backgroundSync.WorkerReportsProgress = false;
            // Wired before ConnectClient runs, so the sync started from the constructor already
            // has its handler.
            _backgroundSync.DoWork += BackgroundSyncDoWork;

            BackgroundProcessing = false;

            // Connects at once, so a new connector starts syncing in the background as soon as it
            // is built; with the server setting off it returns ConnectionFailed and nothing runs.
            ConnectClient();
        }

        /// <summary>
        /// Read-and-clear: returns true once after each successful Sync, then false until the next
        /// one, so a poller acts on each refresh only once.
        /// </summary>
        public bool Refreshed()
        {
            bool returnValue = _refreshed;
            _refreshed = false;
            return returnValue;
        }
        /// <summary>
        /// Filled by DoSynchronization from GetMe; stays null until that call first succeeds.
        /// </summary>
        private User _me = null;
        public User ConnectedAs { get { return _me; } }

        public ServerReportCollection MyReports
        {
            get { return _myReports; }
            private set
            {
                // This and the setters below raise PropertyChanged only when a different instance
                // is assigned, so reassigning the same collection raises nothing.
                if (!ReferenceEquals(_myReports, value))
                {
                    _myReports = value;
                    OnPropertyChanged("MyReports");
                }
            }
        }

        public ObservableCollection<Role> MyRoles
        {
            get { return _myRoles; }
            private set
            {
                if (!ReferenceEquals(_myRoles, value))
                {
                    _myRoles = value;
                    OnPropertyChanged("MyRoles");
                }
            }
        }

        public ObservableCollection<Organization> MyOrganizations
        {
            get { return _myOrganizations; }
            private set
            {
                if (!ReferenceEquals(_myOrganizations, value))
                {
                    _myOrganizations = value;
                    OnPropertyChanged("MyOrganizations");
                }
            }
        }

        /// <summary>
        /// Read-only; Sync swaps the backing field directly, so no PropertyChanged is raised for
        /// Reports.
        /// </summary>
        public ServerReportCollection Reports
        {
            get { return _reports; }
        }

        public ObservableCollection<Role> Roles
        {
            get { return _roles; }
            private set
            {
                if (!ReferenceEquals(_roles, value))
                {
                    _roles = value;
                    OnPropertyChanged("Roles");
                }
            }
        }

        public ObservableCollection<Organization> Organizations
        {
            get { return _organizations; }
            private set
            {
                if (!ReferenceEquals(_organizations, value))
                {
                    _organizations = value;
                    OnPropertyChanged("Organizations");
                }
            }
        }

        public ObservableCollection<Tag> Tags
        {
            get { return _tags; }
            private set
            {
                if (!ReferenceEquals(_tags, value))
                {
                    _tags = value;
                    OnPropertyChanged("Tags");
                }
            }
        }

        public ObservableCollection<Visualizer> Visualizers
        {
            get { return _visualizers; }
            private set
            {
                if (!ReferenceEquals(_visualizers, value))
                {
                    _visualizers = value;
                    OnPropertyChanged("Visualizers");
                }
            }
        }

        public bool Connected
        {
            get { return _connected; }
        }

        private bool _backgroundProcessing = false;
        /// <summary>
        /// True while BackgroundSyncDoWork runs; it is set from the worker thread, so its
        /// PropertyChanged arrives on that thread.
        /// </summary>
        public bool BackgroundProcessing
        {
            get { return _backgroundProcessing; }
            set
            {
                if (_backgroundProcessing != value)
                {
                    _backgroundProcessing = value;
                    OnPropertyChanged("BackgroundProcessing");
                }
            }
        }

        /// <summary>
        /// Reconnects the client to a location in Properties.Settings.Default.ServiceHostname
        /// </summary>
        public ConnectionResult ConnectClient()
        {
            return ConnectClient(true);
        }

        /// <summary>
        /// Reconnects the client to a location in Properties.Settings.Default.ServiceHostname
        /// </summary>
        /// <param name="asynchronous">True, if you want the reconnect to run (or check if it's running in Async mode. 
        /// False, if you want to force the connection to refresh. 
        /// In either case, the result below (whether cached or newly created) will be returned.</param>
        public ConnectionResult ConnectClient(bool asynchronous)
        {
            // With the server setting off, no proxy is built and the method falls through to
            // return ConnectionFailed.
            if (Properties.Settings.Default.IsUsingVividServer)
            {
                try
                {
                    // The named endpoint configuration supplies the binding and the default
                    // address.
                    _proxy = new VividServiceClient("WSHttpBinding_IVividService");
                    // if the configuration doesn't have a listener set for this, we'll set it for them.
                    if (string.IsNullOrEmpty(Properties.Settings.Default.ServiceHostname))
                    {
                        // An empty setting is filled from the configured endpoint, so later
                        // connects take the address branch below.
                        Properties.Settings.Default.ServiceHostname = _proxy.Endpoint.Address.Uri.AbsoluteUri;
                    }
                    else
                    {
                        // Only the URI changes; identity and headers are carried over from the
                        // configured endpoint.
                        _proxy.Endpoint.Address =
                            new EndpointAddress(new Uri(Properties.Settings.Default.ServiceHostname),
                                                _proxy.Endpoint.Address.Identity, _proxy.Endpoint.Address.Headers);
                    }

                    // If a sync is already running neither path starts another, so a reconnect
                    // raised from inside the worker only rebuilds the proxy.
                    if (!_backgroundSync.IsBusy)
                    {
                        if (asynchronous)
                            _backgroundSync.RunWorkerAsync();
                        else
                            DoSynchronization();
                    }

                    // Means the proxy was built; whether the server answered is known only from
                    // _connected after the sync.
                    return ConnectionResult.Connected;
                }
                catch (Exception ex)
                {
                    // Tagging the exception makes HandleClientProxyException skip its reconnect,
                    // so a failed connect does not call ConnectClient again in a loop.
                    ex.Data.Add("ConnectClient", "Vivid");
                    HandleClientProxyException(ex);
                }
            }

            _connected = false;
            return ConnectionResult.ConnectionFailed;
        }

        /// <summary>
        /// Represents a attempt to initialize the Administration Task Pane
        /// This is typically performed after the proper credentials have been loaded from the server.
        /// </summary>
        /// <remarks>This should ALWAYS be executed from the main UI context in an Excel Spreadsheet. Otherwise,
        /// you will run into threading issues (hooray parallelism!).</remarks>
        public void AttemptToInitializeAdminTaskPane()
        {
            // Does nothing until the background sync has set the admin flag, so calling it earlier
            // has no effect.
            if (_isAdminChecked && VividGlobals.VividAddIn.IsAdmin)
            {
                Globals.ThisAddIn.InitializeAdminTaskPane();
            }
        }
        
        /// <summary>
        /// Synchronize to Server in the background
        /// </summary>
        private void BackgroundSyncDoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread; the finally clears the flag even when SetIsAdmin throws.
            BackgroundProcessing = true;
            try
            {
                DoSynchronization();

                // Admin status is asked only once per connector; if SetIsAdmin throws, the flag
                // stays false and the next background sync tries again, and the task pane setup is
                // then queued through the dispatcher so it runs on the UI thread.
                if (!_isAdminChecked)
                {
                    VividGlobals.VividAddIn.SetIsAdmin();
                    _isAdminChecked = true;
                }

                // for the purpose of thread safety, we're going to call an Action function on the UI context
                // on the spreadsheet (which is generally safe)
                VividGlobals.VividAddIn.WorksheetCommit.Dispatcher.BeginInvoke(new Action(AttemptToInitializeAdminTaskPane));
            }
            finally
            {
                BackgroundProcessing = false;
            }
        }

        /// <summary>
        /// Synchronize local report cache to Server
        /// </summary>
        private void DoSynchronization()
        {
            try
            {
                // GetMe runs first; if it throws, Sync is skipped and the tagged exception causes
                // no reconnect.
                this._me = this._proxy.GetMe();
                Sync();
                Security.CapabilitiesManager.CapabilitiesMatrix = GetCapabilitiesMatrix();
                _connected = true;
            }
            catch (Exception ex)
            {
                ex.Data.Add("ConnectClient", "Vivid");
                HandleClientProxyException(ex);

                _connected = false;
            }
        }

        public void Sync()
        {
            // Fetches only when the elapsed span exceeds _refreshInterval: for example 45 seconds
            // since _lastSync exceeds 30 and fetches, while 20 seconds returns at once.
            TimeSpan lastSyncSpan = DateTime.Now - _lastSync;
            if (lastSyncSpan > _refreshInterval)
            {
                try
                {
                    // Reports are rebuilt from scratch each time, so reports deleted on the server
                    // drop out of the cache.
                    _reports = new ServerReportCollection();
                    foreach (Report report in _proxy.GetServerReports())
                    {
                        _reports.AddReport(report);
                    }

                    // Each assignment goes through a setter that raises PropertyChanged when the
                    // returned instance differs from the cached one.
                    MyRoles = _proxy.GetServerRoles();
                    Roles = _proxy.GetAllServerRoles();
                    MyOrganizations = _proxy.GetServerOrganizations();
                    Organizations = _proxy.GetAllServerOrganizations();
                    Tags = _proxy.GetServerTags();
                    Visualizers = _proxy.GetServerVisualizers();

                    _refreshed = true;
                    _connected = true;
                }
                catch (FaultException fex)
                {
                    // A FaultException is a fault returned by the service; its message is shown,
                    // preferring the inner exception's, and the proxy is kept rather than aborted.
                    string faultMessage = fex.InnerException != null ? fex.InnerException.Message : fex.Message;
                    MessageBox.Show(string.Format(CultureInfo.CurrentCulture, "Error in Vivid Service: {0}", faultMessage), "Vivid Service Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                }
                catch (Exception ex)
                {
                    // Other failures, such as transport errors, carry no ConnectClient tag, so the
                    // proxy is aborted and a reconnect does happen.
                    HandleClientProxyException(ex);
                }
            }
        }
    
        #endregion
    
        #region Wrapper Methods (call Vivid Service)

        /// <summary>
        /// On failure returns a new empty descriptor instead of null, so callers always get an
        /// object.
        /// </summary>
        public FieldTypeDescriptor GetCubeFieldDataType(string cube, int reportId, string field)
        {
            FieldTypeDescriptor fieldTypeDescriptor = new FieldTypeDescriptor();
            
            try
            {
                fieldTypeDescriptor = _proxy.GetCubeFieldDataType(cube, reportId, field);
                _connected = true;
            }
            catch (Exception ex)
            {
                HandleClientProxyException(ex);
            }

            return fieldTypeDescriptor;
        }

        /// <summary> 
        /// Searches for a geographic location saved on the server under the specified name. Returns null if not found.
        /// </summary>
        /// <param name="name">The name of the desired mapping. This should correspond with a location on a map.</param>
        public GeographicLocationMapping GetGeographicLocation(string name)
        {
            try
            {
                return _proxy.GetGeographicLocation(name);
            }
            catch (Exception ex)
            {
                HandleClientProxyException(ex);
                return null;
            }
        }

        /// <summary>
        /// Like the wrappers below, a failed call aborts and rebuilds the proxy through
        /// HandleClientProxyException and returns null or false, so callers cannot tell a failure
        /// from a genuine null or false result.
        /// </summary>
        public User GetMe()
        {
            try
            {
                // Unlike DoSynchronization, this does not update ConnectedAs.
                return _proxy.GetMe();
            }
            catch (Exception ex)
            {
                HandleClientProxyException(ex);
                return null;
            }
        }

        public CapabilitiesMatrix GetCapabilitiesMatrix()
        {
            try
            {
                return this._proxy.GetCapabilitiesMatrix();
            }
            catch (Exception ex)
            {
                HandleClientProxyException(ex);
                return null;
            }
        }

        public ObservableCollection<User> GetUsersInRole(Role role)
        {
            try
            {
                return _proxy.GetUsersInRole(role);
            }
            catch (Exception ex)
            {
                HandleClientProxyException(ex);
                return null;
            }
        }

        public ObservableCollection<User> GetUsersInOrganization(Organization organization)
        {
            try
            {
                return _proxy.GetUsersInOrganization(organization);
            }
            catch (Exception ex)
            {
                HandleClientProxyException(ex);
                return null;
            }
        }

        /// <summary>
        /// False means either the server refused or the call failed; a failure also triggers a
        /// reconnect.
        /// </summary>
        public bool AddUserToRole(User user, Role role)
        {
            try
            {
                return _proxy.AddUserToRole(user, role);
            }
            catch (Exception ex)
            {
                HandleClientProxyException(ex);
                return false;
            }
        }

        public bool AddUserToOrganization(User user, Organization organization)
        {
            try
            {
                return _proxy.AddUserToOrganization(user, organization);
            }
            catch (Exception ex)
            {
                HandleClientProxyException(ex);
                return false;
            }
        }

        public bool RemoveUserFromRole(User user, Role role)
        {
            try
            {
                return _proxy.RemoveUserFromRole(user, role);
            }
            catch (Exception ex)
            {
                HandleClientProxyException(ex);
                return false;
            }
        }

        public bool RemoveUserFromOrganization(User user, Organization organization)
        {
            try
            {
                return _proxy.RemoveUserFromOrganization(user, organization);
            }
            catch (Exception ex)
            {
                HandleClientProxyException(ex);
                return false;
            }
        }

        /// <summary>
        /// Asks the server on every call; the one-time flag used by the task pane comes from
        /// SetIsAdmin instead.
        /// </summary>
        public bool IsAdmin()
        {
            try
            {
                return _proxy.IsAdmin();
            }
            catch (Exception ex)
            {
                HandleClientProxyException(ex);
                return false;
            }
        }

        public bool IsSuperAnalyst()
        {
            try
            {
                // Without a server every user counts as a super analyst; with one, a failed call
                // returns false.
                if (Properties.Settings.Default.IsUsingVividServer)
                    return _proxy.IsSuperAnalyst();
                return true;
            }
            catch (Exception ex)
            {
                HandleClientProxyException(ex);
                return false;
            }
        }

        public bool IsSpecificRole(string role)
        {
            try
            {
                return _proxy.IsSpecificRole(role);
            }
            catch (Exception ex)
            {
                HandleClientProxyException(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns whatever _reports holds after Sync, which is the previous collection when the
        /// interval has not yet passed.
        /// </summary>
        public ServerReportCollection SyncReportsWithServer()
        {
            Sync();
            return _reports;
        }

        public bool PublishReport(Report report)
        {
            // A null report is rejected before any server call, so it never triggers a reconnect.
            if (report == null)
                return false;
            
            try
            {
                return _proxy.PublishReport(report);
            }
            catch (Exception ex)
            {
                // Shown as the literal text null when there is no inner exception or its message
                // is empty.
                string innerMessage = "null";
                if (ex.InnerException != null)
                {
                    innerMessage = ex.InnerException.Message;
                    if (string.IsNullOrEmpty(innerMessage))
                        innerMessage = "null";
                }
                // The message box blocks the calling thread until dismissed, before the proxy is
                // aborted and rebuilt.
                MessageBox.Show("Exception trying to publish report: " + ex.Message + "\nInner message: " + innerMessage + "\nStack trace:" + ex.StackTrace);
                HandleClientProxyException(ex);
            }

            return false;
        }

        public bool UpdateReport(Report report, bool doPurge)
        {
            if (report == null)
                return false;
            
            try
            {
                return _proxy.UpdateReport(report, doPurge);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception trying to publish report: " + ex.Message);
                HandleClientProxyException(ex);
            }

            return false;
        }

        public bool DeleteReport(Report report)
        {
            if (report == null)
                return false;

            try
            {
                return _proxy.DeleteReport(report);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception trying to delete report: " + ex.Message);
                HandleClientProxyException(ex);
            }

            return false;
        }

        public Report GetFullReport(int reportId)
        {
            try
            {
                // On failure a message is shown and null returned, so callers must check for null.
                return _proxy.GetFullReport(reportId);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception trying to get report: " + ex.Message);
                HandleClientProxyException(ex);
            }

            return null;
        }

        /// <summary>
        /// Sends the four cached collections in turn; each call catches its own failure, so one
        /// failing still lets the rest run on the rebuilt proxy.
        /// </summary>
        public void Update()
        {
            UpdateRoles();
            UpdateOrganizations();
            UpdateTags();
            UpdateVisualizers();
        }

        public void UpdateRoles()
        {
            try
            {
                // Sends the whole Roles collection as held locally, including edits made to it
                // since the last Sync.
                _proxy.UpdateRoles(Roles);
            }
            catch (Exception ex)
            {
                HandleClientProxyException(ex);
            }
        }

        public void UpdateOrganizations()
        {
            try
            {
                _proxy.UpdateOrganizations(Organizations);
            }
            catch (Exception ex)
            {
                HandleClientProxyException(ex);
            }
        }

        public void UpdateTags()
        {
            try
            {
                _proxy.UpdateTags(Tags);
            }
            catch (Exception ex)
            {
                HandleClientProxyException(ex);
            }
        }

        public void UpdateVisualizers()
        {
            try
            {
                _proxy.UpdateVisualizers(Visualizers);
            }
            catch (Exception ex)
            {
                HandleClientProxyException(ex);
            }
        }

        #endregion

        private void HandleClientProxyException(Exception e)
        {
            // Abort rather than Close, since a faulted WCF channel cannot be closed gracefully.
            if (_proxy != null)
                _proxy.Abort();
            _connected = false;
            // Exceptions tagged ConnectClient came from connecting itself and are not retried
            // here.
            if (!e.Data.Contains("ConnectClient"))
            {
                ConnectClient();
            }
        }

        #region Standard Event Handling and Disposability

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                // Raised on whichever thread changed the property, which during a background sync
                // is the worker thread.
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // Called with false, nothing is released; with true, the background worker is
            // disposed.
            if (disposing)
            {
                if (_backgroundSync != null)
                {
                    _backgroundSync.Dispose();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
