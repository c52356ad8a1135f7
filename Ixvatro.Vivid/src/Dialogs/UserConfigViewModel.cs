/*
 * Backs the settings dialog. The constructor copies the stored user settings into bindable
 * properties, and edits stay in those properties until the OK command writes them back and saves.
 * OK then reconnects the service, or refreshes the active pivot table, when the hostname or the
 * DisableVividPte flag changed. Cancel only sets CloseWindow. UseTransparency and OpacitySetting
 * are the exception: they write to the settings object as soon as they are set. Two test commands
 * probe the service and the map-server address and report the result through status text and brush
 * properties.
 */
using Ixvatro.Vivid.Converters;
using Ixvatro.Vivid.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Net;
using System.Windows.Media;
using Settings = Ixvatro.Vivid.Properties.Settings;
using WinFormsMessage = System.Windows.Forms.MessageBox;

namespace Ixvatro.Vivid.Dialogs
{
    /// <summary>
    /// Number settings are held as strings so text boxes can bind to them directly; they are parsed
    /// back into numbers only in ApplySettings, using the invariant culture.
    /// </summary>
    public class UserConfigViewModel : IContextSensitiveHelpProvider, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the bindable properties below. Most are filled from Settings.Default
        /// by InitializeProperties, and each setter raises PropertyChanged only when the value
        /// really changes.
        /// </summary>
        private bool _isSmartFilterDefault;
        private bool _closeWindow;
        private Brush _connectionStatusForeground;
        private Brush _geoConnectionStatusForeground;
        private string _connectionStatusContent;
        private string _geoConnectionStatusContent;
        private string _password;
        private string _largeHierarchySize;
        private string _serverUri;
        private bool _useWindowsAuth;
        private string _userName;
        private bool _searchExactName;
        private bool _searchMemberProperties;
        private bool _searchExactMatch;
        private bool _isUsingVividServer;
        private bool _disableVividPte;
        private string _mdxIndentWidth;
        private string _mdxMaxLineWidth;
        private string _mdxCommaLocation;
        private bool _mdxColorFunctionNames;
        private bool _mdxIncludeVividCalculations;
        private string _geoControlUri;
        private string _drillthroughMaxRows;

        /// <summary>
        /// This is the value ApplySettings stores as the service password. Password holds what the
        /// user typed and reaches this field only through PasswordChanged.
        /// </summary>
        private string _editedPassword;
        /// <summary>
        /// Set in OkCommandExecute by comparing the stored hostname with ServerUri before
        /// ApplySettings overwrites it, and cleared again after reconnecting.
        /// </summary>
        private bool _hostNameChanged;

        /// <summary>
        /// Loads the stored settings before creating the commands. All five commands report that
        /// they can always execute.
        /// </summary>
        public UserConfigViewModel()
        {
            InitializeProperties();

            OkCommand = new PermissionedCommand<object>(OkCommandExecute, OkCommandCanExecute);
            HelpCommand = new PermissionedCommand<object>(HelpExecute, HelpCanExecute);
            CancelCommand = new PermissionedCommand<object>(CancelExecute, CancelCanExecute);
            TestConnectCommand = new PermissionedCommand<object>(TestConnectExecute, TestConnectCanExecute);
            GeoTestConnectCommand = new PermissionedCommand<object>(GeoTestConnectExecute, GeoTestConnectCanExecute);
        }

        public bool IsSmartFilterDefault
        {
            get
            {
                return _isSmartFilterDefault;
            }
            set
            {
                if (value != _isSmartFilterDefault)
                {
                    _isSmartFilterDefault = value;
                    OnPropertyChanged("IsSmartFilterDefault");
                }
            }
        }

        public bool CloseWindow
        {
            get
            {
                return _closeWindow;
            }
            set
            {
                if (_closeWindow != value)
                {
                    _closeWindow = value;
                    OnPropertyChanged("CloseWindow");
                }
            }
        }

        /// <summary>
        /// Compared by reference, so assigning the same brush instance again raises no
        /// notification.
        /// </summary>
        public Brush ConnectionStatusForeground
        {
            get
            {
                return _connectionStatusForeground;
            }
            set
            {
                if (ReferenceEquals(_connectionStatusForeground, value) == false)
                {
                    _connectionStatusForeground = value;
                    OnPropertyChanged("ConnectionStatusForeground");
                }
            }
        }

        public Brush GeoConnectionStatusForeground
        {
            get
            {
                return _geoConnectionStatusForeground;
            }
            set
            {
                if (ReferenceEquals(_geoConnectionStatusForeground, value) == false)
                {
                    _geoConnectionStatusForeground = value;
                    OnPropertyChanged("GeoConnectionStatusForeground");
                }
            }
        }

        public string ConnectionStatusContent
        {
            get
            {
                return _connectionStatusContent;
            }
            set
            {
                if (_connectionStatusContent != value)
                {
                    _connectionStatusContent = value;
                    OnPropertyChanged("ConnectionStatusContent");
                }
            }
        }

        public string GeoConnectionStatusContent
        {
            get
            {
                return _geoConnectionStatusContent;
            }
            set
            {
                if (_geoConnectionStatusContent != value)
                {
                    _geoConnectionStatusContent = value;
                    OnPropertyChanged("GeoConnectionStatusContent");
                }
            }
        }

        /// <summary>
        /// Not loaded from settings, so it starts as null. Its value is saved only after
        /// PasswordChanged copies it into EditedPassword.
        /// </summary>
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                if (_password != value)
                {
                    _password = value;
                    OnPropertyChanged("Password");
                }
            }
        }

        public string LargeHierarchySize
        {
            get
            {
                return _largeHierarchySize;
            }
            set
            {
                int val;

                // Text that does not parse as an int is dropped without a notification, so the
                // last valid value stays. For example, "abc" leaves "500" in place, while "750"
                // replaces it.
                if (int.TryParse(value, out val) && _largeHierarchySize != value)
                {
                    _largeHierarchySize = value;
                    OnPropertyChanged("LargeHierarchySize");
                }
            }
        }

        public string ServerUri
        {
            get
            {
                return _serverUri;
            }
            set
            {
                if (_serverUri != value)
                {
                    _serverUri = value;
                    OnPropertyChanged("ServerUri");
                }
            }
        }

        public bool UseWindowsAuth
        {
            get
            {
                return _useWindowsAuth;
            }
            set
            {
                if (_useWindowsAuth != value)
                {
                    _useWindowsAuth = value;
                    OnPropertyChanged("UseWindowsAuth");
                }
            }
        }

        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                if (_userName != value)
                {
                    _userName = value;
                    OnPropertyChanged("UserName");
                }
            }
        }

        public bool SearchExactName
        {
            get
            {
                return _searchExactName;
            }
            set
            {
                if (_searchExactName != value)
                {
                    _searchExactName = value;
                    OnPropertyChanged("SearchExactName");
                }
            }
        }

        public bool SearchMemberProperties
        {
            get
            {
                return _searchMemberProperties;
            }
            set
            {
                if (_searchMemberProperties != value)
                {
                    _searchMemberProperties = value;
                    OnPropertyChanged("SearchMemberProperties");
                }
            }
        }

        public bool SearchExactMatch
        {
            get
            {
                return _searchExactMatch;
            }
            set
            {
                if (_searchExactMatch != value)
                {
                    _searchExactMatch = value;
                    OnPropertyChanged("SearchExactMatch");
                }
            }
        }

        public bool IsUsingVividServer
        {
            get
            {
                return _isUsingVividServer;
            }
            set
            {
                if (_isUsingVividServer != value)
                {
                    _isUsingVividServer = value;
                    OnPropertyChanged("IsUsingVividServer");
                }
            }
        }

        public bool DisableVividPte
        {
            get
            {
                return _disableVividPte;
            }
            set
            {
                if (_disableVividPte != value)
                {
                    _disableVividPte = value;
                    OnPropertyChanged("DisableVividPte");
                }
            }
        }

        /// <summary>
        /// Not checked here. ApplySettings parses it with uint.Parse, so by the time OK runs it
        /// must be a non-negative whole number.
        /// </summary>
        public string MdxIndentWidth
        {
            get
            {
                return _mdxIndentWidth;
            }
            set
            {
                if (_mdxIndentWidth != value)
                {
                    _mdxIndentWidth = value;
                    OnPropertyChanged("MdxIndentWidth");
                }
            }
        }

        public string MdxMaxLineWidth
        {
            get
            {
                return _mdxMaxLineWidth;
            }
            set
            {
                if (_mdxMaxLineWidth != value)
                {
                    _mdxMaxLineWidth = value;
                    OnPropertyChanged("MdxMaxLineWidth");
                }
            }
        }

        /// <summary>
        /// Holds the display text that BoolToMdxQueryCommaStyleConverter produced from the stored
        /// flag, and is turned back into that flag on save.
        /// </summary>
        public string MdxCommaLocation
        {
            get
            {
                return _mdxCommaLocation;
            }
            set
            {
                if (_mdxCommaLocation != value)
                {
                    _mdxCommaLocation = value;
                    OnPropertyChanged("MdxCommaLocation");
                }
            }
        }

        public bool MdxColorFunctionNames
        {
            get
            {
                return _mdxColorFunctionNames;
            }
            set
            {
                if (_mdxColorFunctionNames != value)
                {
                    _mdxColorFunctionNames = value;
                    OnPropertyChanged("MdxColorFunctionNames");
                }
            }
        }

        public bool MdxIncludeVividCalculations
        {
            get
            {
                return _mdxIncludeVividCalculations;
            }
            set
            {
                if (_mdxIncludeVividCalculations != value)
                {
                    _mdxIncludeVividCalculations = value;
                    OnPropertyChanged("MdxIncludeVividCalculations");
                }
            }
        }

        public string GeoControlUri
        {
            get
            {
                return _geoControlUri;
            }
            set
            {
                if (_geoControlUri != value)
                {
                    _geoControlUri = value;
                    OnPropertyChanged("GeoControlUri");
                }
            }
        }

        /// <summary>
        /// Not checked here. ApplySettings parses it with int.Parse, so it must be a whole number
        /// when OK runs.
        /// </summary>
        public string DrillthroughMaxRows
        {
            get
            {
                return _drillthroughMaxRows;
            }
            set
            {
                if (_drillthroughMaxRows != value)
                {
                    _drillthroughMaxRows = value;
                    OnPropertyChanged("DrillthroughMaxRows");
                }
            }
        }

        public string EditedPassword
        {
            get
            {
                return _editedPassword;
            }
            set
            {
                if (_editedPassword != value)
                {
                    _editedPassword = value;
                    OnPropertyChanged("EditedPassword");
                }
            }
        }

        /// <summary>
        /// Turns the chosen comma-style text back into the MdxQueryCommaBeforeNewLine flag. Any
        /// exception, whether from the converter or from casting its result to bool, yields false.
        /// </summary>
        private bool ConvertBackMdxCommaLocation()
        {
            BoolToMdxQueryCommaStyleConverter converter = new BoolToMdxQueryCommaStyleConverter();

            try
            {
                return (bool)converter.ConvertBack(MdxCommaLocation, typeof(bool), null, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Turns the stored MdxQueryCommaBeforeNewLine flag into display text for MdxCommaLocation.
        /// Any exception, including a result that is not a string, yields null. It is static
        /// because it reads only Settings.Default.
        /// </summary>
        private static string ConvertMdxCommaLocation()
        {
            BoolToMdxQueryCommaStyleConverter converter = new BoolToMdxQueryCommaStyleConverter();

            try
            {
                return (string)converter.Convert(Settings.Default.MdxQueryCommaBeforeNewLine, typeof(bool), null, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string[] MdxQueryCommaStyles
        {
            get
            {
                // A new two-item array is built on every read.
                return new[] { "Before New Line", "After New Line" };
            }
        }

        /// <summary>
        /// Copies the current Password into EditedPassword, which is the value ApplySettings saves.
        /// Until this is called, the stored password is kept.
        /// </summary>
        public void PasswordChanged()
        {
            EditedPassword = Password;
        }

        /// <summary>
        /// Overwrites every editable property from Settings.Default and resets CloseWindow, so the
        /// dialog shows what is stored. Numbers are formatted with the invariant culture to match
        /// the invariant parsing in ApplySettings.
        /// </summary>
        internal void InitializeProperties()
        {
            CloseWindow = false;

            OkCommand = new PermissionedCommand<object>(OkCommandExecute, OkCommandCanExecute);

            EditedPassword = Settings.Default.ServicePassword;
            ServerUri = Settings.Default.ServiceHostname;
            UseWindowsAuth = Settings.Default.ServiceUseNTLM;
            UserName = Settings.Default.ServiceUsername;
            SearchExactName = Settings.Default.SearchExactMatch;
            SearchMemberProperties = Settings.Default.SearchMemberProperties;
            SearchExactMatch = Settings.Default.SearchExactMatch;
            DisableVividPte = Settings.Default.DisableVividPte;
            MdxIndentWidth = Settings.Default.MdxQueryIndentWidth.ToString(CultureInfo.InvariantCulture);
            MdxMaxLineWidth = Settings.Default.MdxQueryMaxLineWidth.ToString(CultureInfo.InvariantCulture);
            MdxCommaLocation = ConvertMdxCommaLocation();
            MdxColorFunctionNames = Settings.Default.MdxQueryColorFunctionNames;
            MdxIncludeVividCalculations = Settings.Default.MdxQueryIncludeVividCalculations;
            GeoControlUri = Settings.Default.GeoControlUri;
            DrillthroughMaxRows = Settings.Default.DrillthroughMaxRows.ToString(CultureInfo.InvariantCulture);

            // Only the map-server status gets a starting caption; the service status text stays
            // null until a test runs.
            GeoConnectionStatusContent = "Test Connection";
            EditedPassword = Settings.Default.ServicePassword;
            LargeHierarchySize = Settings.Default.LargeHierarchy.ToString(CultureInfo.InvariantCulture);
            IsUsingVividServer = Settings.Default.IsUsingVividServer;
            IsSmartFilterDefault = Settings.Default.IsSmartFilterDefault;
        }

        /// <summary>
        /// Copies the edited values into Settings.Default without saving them; OkCommandExecute
        /// calls Save afterwards. The uint and int parses throw on text that is not a valid number,
        /// and uint also throws on a negative one. A throw stops the method with the earlier
        /// settings already assigned and the later ones untouched.
        /// </summary>
        internal void ApplySettings()
        {
            Settings.Default.ServiceHostname = ServerUri;
            Settings.Default.ServiceUseNTLM = UseWindowsAuth;
            Settings.Default.ServiceUsername = UserName;
            Settings.Default.SearchExactMatch = SearchExactName;
            Settings.Default.SearchMemberProperties = SearchMemberProperties;
            Settings.Default.SearchExactMatch = SearchExactMatch;
            Settings.Default.DisableVividPte = DisableVividPte;
            Settings.Default.MdxQueryIndentWidth = uint.Parse(MdxIndentWidth, CultureInfo.InvariantCulture);
            Settings.Default.MdxQueryMaxLineWidth = uint.Parse(MdxMaxLineWidth, CultureInfo.InvariantCulture);
            Settings.Default.MdxQueryCommaBeforeNewLine = ConvertBackMdxCommaLocation();
            Settings.Default.MdxQueryColorFunctionNames = MdxColorFunctionNames;
            Settings.Default.MdxQueryIncludeVividCalculations = MdxIncludeVividCalculations;
            Settings.Default.GeoControlUri = GeoControlUri;
            Settings.Default.DrillthroughMaxRows = int.Parse(DrillthroughMaxRows, CultureInfo.InvariantCulture);

            Settings.Default.ServicePassword = EditedPassword;
            Settings.Default.IsUsingVividServer = IsUsingVividServer;
            // The service ribbon buttons follow the flag at once, before the settings are saved.
            if (IsUsingVividServer)
            {
                ThisAddIn.Ribbon.EnableVividServiceButtons();
            }
            else
            {
                ThisAddIn.Ribbon.DisableVividServiceButtons();
            }
            Settings.Default.IsSmartFilterDefault = IsSmartFilterDefault;
            // The cube caches are told to repopulate only when the text parses and differs from
            // the stored size. For example, with 500 stored, "500" does nothing, while "800"
            // stores 800 and notifies every pivot table.
            int largeHierarchySize;
            if (int.TryParse(LargeHierarchySize, out largeHierarchySize)
                && largeHierarchySize != Settings.Default.LargeHierarchy)
            {
                Settings.Default.LargeHierarchy = largeHierarchySize;
                InvokePropertyChanged();
            }
        }

        /// <summary>
        /// Walks every pivot table manager held by the context manager and raises the
        /// IsLargeHierarchy dimension change on each one's cube cache. If there is no manager
        /// dictionary, it does nothing.
        /// </summary>
        internal static void InvokePropertyChanged()
        {
            var pivotTableManagers = VividGlobals.VividAddIn.ContextManager.PivotTableManagers;

            if (pivotTableManagers == null) return;

            foreach (PivotTableManager pivotTableManager in pivotTableManagers.Values)
            {
                // A change in this value alters the behavior of the CubeCache, so it requires a repopulate.
                pivotTableManager.CubeCache.CubeCache.InvokePropertyChangedDimensions("IsLargeHierarchy");
            }
        }

        /// <summary>
        /// Reads and writes Settings.Default directly instead of a backing field, so a change
        /// reaches the live settings at once and Cancel does not undo it. It is written to disk
        /// only if OK later calls Save.
        /// </summary>
        public bool UseTransparency
        {
            get
            {
                return Settings.Default.UseTransparency;
            }
            set
            {
                if (value != Settings.Default.UseTransparency)
                {
                    Settings.Default.UseTransparency = value;
                    OnPropertyChanged("UseTransparency");
                }
            }
        }

        public string OpacitySetting
        {
            get
            {
                // Shown as tenths of the stored opacity: the getter multiplies by 10 and truncates
                // to int, so a stored 0.5 shows "5".
                return ((int)(Settings.Default.Opacity * 10)).ToString(CultureInfo.CurrentCulture);
            }
            set
            {
                try
                {
                    // Parsed with the current culture to match the getter's formatting. Values
                    // over 10 are capped, then divided by 10, so "15" stores 1.0 and "4" stores
                    // 0.4.
                    double opacity = Double.Parse(value, CultureInfo.CurrentCulture);

                    if (opacity > 10)
                    {
                        opacity = 10;
                    }

                    opacity = opacity / 10;

                    if (Settings.Default.Opacity != opacity)
                    {
                        Settings.Default.Opacity = opacity;
                        OnPropertyChanged("OpacitySetting");
                    }
                }
                catch (Exception)
                {
                    // Text that does not parse ends up here. A message box reports it, and a
                    // change notification for OpacitySetting is raised even though nothing was
                    // stored.
                    WinFormsMessage.Show(
                                "The transparency setting requires an integer value between 1 and 10",
                                "Transparency Setting",
                                System.Windows.Forms.MessageBoxButtons.OK,
                                System.Windows.Forms.MessageBoxIcon.Hand,
                                System.Windows.Forms.MessageBoxDefaultButton.Button1,
                                System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly);
                    OnPropertyChanged("OpacitySetting");
                }
            }
        }

        #region OkCommand
        public PermissionedCommand<object> OkCommand { get; set; }

        /// <summary>
        /// The PTE flag and the hostname comparison are captured before ApplySettings. Afterwards
        /// Settings.Default already holds the new values, and no change could be detected. The
        /// order is apply, save, reconnect and refresh, and finally close.
        /// </summary>
        public void OkCommandExecute(object notUsed)
        {
            bool disablePte = Settings.Default.DisableVividPte;

            _hostNameChanged = Settings.Default.ServiceHostname != ServerUri;
            ApplySettings();

            Settings.Default.Save();

            if (_hostNameChanged == true)
            {
                // Reconnects the current context's service client only when the hostname was
                // edited.
                VividGlobals.VividAddIn.ContextManager.CurrentContext.ServiceConnector.ConnectClient();
                _hostNameChanged = false;
            }

            if (disablePte != Settings.Default.DisableVividPte)
            {
                // When the PTE flag has flipped, the context manager re-resolves the pivot table
                // under the active cell of the active workbook. If the flag is now off, that
                // table's current layout is then synced with the cube cache list.
                VividGlobals.VividAddIn.ContextManager.ChangePivotTableWithRange(
                    VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook,
                    VividGlobals.VividAddIn.ApplicationInterface.ActiveCell);

                if (Settings.Default.DisableVividPte == false)
                {
                    VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CurrentLayout.Sync(
                        VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.PivotTableExcel,
                        PresentationEngine.PivotTableUpdatee.CubeCacheList);
                }
            }

            CloseWindow = true;
        }
        public bool OkCommandCanExecute(object notUsed)
        {
            return true;
        }
        #endregion OkCommand

        #region HelpCommand

        public PermissionedCommand<object> HelpCommand { get; set; }
        public void HelpExecute(object notUsed)
        {
            // Opens the help page named by DocumentationPath.
            VividHelpSystem.ShowContextSensitiveHelp(DocumentationPath);
        }
        public bool HelpCanExecute(object notUsed)
        {
            return true;
        }

        public string DocumentationPath { get{ return "ConfiguringVivid.html"; } }
        #endregion

        #region CancelCommand
        public PermissionedCommand<object> CancelCommand { get; set; }
        public void CancelExecute(object notUsed)
        {
            // Closes without calling ApplySettings or Save.
            CloseWindow = true;
        }
        public bool CancelCanExecute(object notUsed)
        {
            return true;
        }
        #endregion CancelCommand

        #region TestConnectCommand
        public PermissionedCommand<object> TestConnectCommand { get; set; }
        public void TestConnectExecute(object notUsed)
        {
            // Tests the service with a new ServiceConnector rather than the current context's
            // connector. The result sets the status colour and text: connection or login failure
            // gives red, success gives green, and any other result gives yellow.
            ConnectionResult cr = new ServiceConnector().ConnectClient(false);

            switch(cr)
            {
                case ConnectionResult.ConnectionFailed:
                    ConnectionStatusForeground = Brushes.Red;
                    ConnectionStatusContent = "Couldn't connect";
                    break;
                case ConnectionResult.AuthenticationFailed:
                    ConnectionStatusForeground = Brushes.Red;
                    ConnectionStatusContent = "Couln't login";
                    break;
                case ConnectionResult.Connected:
                    ConnectionStatusForeground = Brushes.Green;
                    ConnectionStatusContent = "Connection successful";
                    break;
                default:
                    ConnectionStatusForeground = Brushes.Yellow;
                    ConnectionStatusContent = "Unknown connection state";
                    break;
            }
        }
        public bool TestConnectCanExecute(object notUsed)
        {
            return true;
        }
        #endregion TestConnectCommand

        #region GeoTestConnectCommand
        public PermissionedCommand<object> GeoTestConnectCommand { get; set; }
        public void GeoTestConnectExecute(object notUsed)
        {
            // Checks only that the address answers. A null or malformed GeoControlUri throws in
            // the Uri constructor, and a failed request or a 5000 ms timeout throws from
            // GetResponse; all of these end in the catch and show red.
            try
            {
                Uri geoPage = new Uri(GeoControlUri);

                WebRequest request = WebRequest.Create(geoPage);
                request.Timeout = 5000;
                // The response is closed straight away, since only reachability is being tested.
                request.GetResponse().Close();

                GeoConnectionStatusForeground = Brushes.Green;
                GeoConnectionStatusContent = "Connection successful";
            }
            catch (Exception)
            {
                GeoConnectionStatusForeground = Brushes.Red;
                GeoConnectionStatusContent = "Couldn't connect";
            }
        }
        public bool GeoTestConnectCanExecute(object notUsed)
        {
            return true;
        }
        #endregion GeoTestConnectCommand

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged if there are subscribers. Names are plain strings, so they must
        /// match the property names exactly.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
