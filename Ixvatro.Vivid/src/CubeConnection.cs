/*
 * Finds, prepares and opens the Analysis Services connection behind an Excel pivot table so
 * visualizers can query its cube. The constructor makes Excel connect the pivot cache if needed.
 * It then reads the ADO connection string, parses impersonation credentials from it and builds an
 * AdomdConnection, in that order because each step reads what the previous one stored. The
 * tri-state _isConnected and the pivot table manager's FailedConnection flag gate every later
 * attempt: once either records a failure, loading and opening stop early. EnsureOpen opens the
 * stored connection, while FreshPivotTableAdomdConnection and PivotTableCubeDef build new ones on
 * demand.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ADODB;
using Microsoft.AnalysisServices.AdomdClient;
using Ixvatro.ReportInterface;
using Ixvatro.Vivid.Utility;

namespace Ixvatro.Vivid
{
    /// <summary>
    /// This class represents the OLAP connection associated with a PivotTable for
    /// Vivid.Visualizers
    /// </summary>
    public class CubeConnection : IDisposable
    {
        /// <summary>
        /// This member stores whether to impersonate a different user when connecting
        /// </summary>
        private bool _impersonate;

        /// <summary>
        /// This member stores domain authentication
        /// </summary>
        private String _domain;

        /// <summary>
        /// This member stores username authentication
        /// </summary>
        private String _username;

        /// <summary>
        /// This member stores password authentication
        /// </summary>
        private String _password;

        /// <summary>
        /// This member stores the PivotTableExcel associated with this connection
        /// </summary>
        private readonly PivotTable _pivotTable;

        /// <summary>
        /// This member stores the PivotTableManager for the PivotTableExcel associated with this connection
        /// </summary>
        private readonly PivotTableManager _pivotTableManager;

        /// <summary>
        /// This member stores the OLAP connection string for the PivotTableExcel
        /// </summary>
        private string _connectionString;

        /// <summary>
        /// This member stores the OLAP command text for the PivotTableExcel
        /// </summary>
        private string _pivotTableCommandText;

        /// <summary>
        /// This member stores the AdomdConnection for this connection
        /// </summary>
        private AdomdConnection _connection;

        /// <summary>
        /// This member stores the CubeDef for the PivotTableExcel
        /// </summary>
        private CubeDef _cubeDef;

        /// <summary>
        /// This member stores the value for whether this connection is established.
        /// 
        /// true - are connected
        /// false - not connected 
        /// null - have not yet tried to establish connection
        /// 
        /// </summary>
        private bool? _isConnected = null;

        /// <summary>
        /// Shared by every instance: while one constructor is inside MakeConnection, any other
        /// constructor that also finds its cache disconnected returns at once, leaving its
        /// connection state null and nothing loaded.
        /// </summary>
        private static bool _inMakeConnection = false;

        public CubeConnection(PivotTableManager pivotTableManager)
        {
            _pivotTableManager = pivotTableManager;
            // Every later PivotCache call goes through this pivot table reference taken from the
            // manager.
            _pivotTable = pivotTableManager.PivotTableExcel;

            PivotCache pivotCache = null;
            bool madeConnection;

            // sometimes when we open the Diagnostic excel file we run into a 'RPC_E_CALL_REJECTED' error
            // therefore retrying a few times until the pivot cache is returned

            int retries = 5;
            while (pivotCache == null)
            {
                // Any exception is swallowed and the call repeated after a short wait. When Excel
                // still gives no cache after five retries, the connection is recorded as failed.
                try
                {
                    pivotCache = _pivotTable.PivotCache();
                }
                catch (Exception)
                {
                }

                if (pivotCache == null)
                {
                    if (retries-- == 0)
                    {
                        _isConnected = false;
                        return;
                    }
                    System.Threading.Thread.Sleep(1000);
                }
            }

            // A cache that Excel already reports as connected skips this block and leaves
            // _isConnected null, which the code below treats the same as connected.
            if (!pivotCache.IsConnected)
            {
                if (_inMakeConnection)
                {
                    return;
                }

                // Set before connecting and cleared in the finally block, so the guard is released
                // even if an unexpected exception escapes.
                _inMakeConnection = true;

                try
                {
                    madeConnection = false;

                    // Each pass either succeeds or breaks, so the body runs at most once; it is
                    // skipped when the manager already recorded a failure, which also leaves
                    // _isConnected null.
                    while (madeConnection == false && !pivotTableManager.FailedConnection)
                    {
                        try
                        {
                            pivotCache.MakeConnection();
                            _isConnected = true;
                            madeConnection = true;
                        }
                        catch (COMException)
                        {
                            // A COM failure is recorded on the manager, so
                            // LoadCubeConnectionString returns without trying again.
                            pivotTableManager.FailedConnection = true;
                            _isConnected = false;
                            break;

                        }
                        catch (Exception)
                        {
                            /* For some reason there is an system call error from VSTA that prevents us from utilizing the ADODB interop references.
                               Despite this error we can still find the connection string and carry on with the connection.
                            */
                            _isConnected = false;
                            break;
                        }
                    }
                }
                finally
                {
                    _inMakeConnection = false;
                }
            }
            // The command text is read whatever the outcome; PivotTableCubeDef later uses it as
            // the name of the cube to find.
            _pivotTableCommandText = Convert.ToString(pivotCache.CommandText, CultureInfo.CurrentCulture);

            if (IsConnected == true || IsConnected == null)
            {
                // The raw connection and command text are cached on the manager before any
                // rewriting done by LoadCubeConnectionString.
                _pivotTableManager.ConnectionStringCached = pivotCache.Connection.ToString();
                _pivotTableManager.CommandTextCached = pivotCache.CommandText;

                // Order matters: impersonation is parsed from the string this call stores, and
                // LoadCubeConnection builds the AdomdConnection from that same string.
                LoadCubeConnectionString();
                LoadImpersonationInformation();
                LoadCubeConnection();

            }
        }

        /// <summary>
        /// Whether the version of this PivotTable is for Excel 2007 or higher
        /// </summary>
        private bool IsExcel2007OrHigherPivotTableVersion
        {
            get { return _pivotTable != null && _pivotTable.Version >= PivotTableVersionList.PivotTableVersion12; }
        }

        /// <summary>
        /// Clear the connection string (ie forget about this and re-establish the connection if needed)
        /// </summary>
        public void ClearConnectionString()
        {
            // Dropping _connection makes the next LoadCubeConnection rebuild both string and
            // connection; _isConnected and _cubeDef are left as they are, so a recorded failure
            // still blocks EnsureOpen.
            _connectionString = null;
            _pivotTableCommandText = null;
            _connection = null;
        }

        /// <summary>
        /// Load the cube connection string from the PivotTableExcel
        /// </summary>
        private void LoadCubeConnectionString()
        {
            // Returns without touching _connectionString, so on a first load after a recorded
            // failure it stays null and callers get no connection.
            if (_pivotTableManager.FailedConnection)
            {
                return;
            }

            // When we attempt to establish a connection, we get a group of Excel PivotCaches in a Microsoft.Office.Interop.Excel PivotTables
            // When we check the individual PivotCaches in that group, sometimes we get an RPC_E_CALL exception
            // Inside this exception block, we try again.
            // After five retries without a cache, the connection is recorded as failed.
            PivotCache pivotCache = null;
            int retries = 5;

            while (pivotCache == null)
            {
                try
                {
                    pivotCache = _pivotTable.PivotCache();
                }
                catch (Exception)
                {
                }

                if (pivotCache == null)
                {
                    if (retries-- == 0)
                    {
                        _isConnected = false;
                        return;
                    }
                    System.Threading.Thread.Sleep(1000);
                }
            }

            if (!pivotCache.IsConnected)
            {
                try
                {
                    // A previously failed connection skips the attempt; the manager flag is raised
                    // before MakeConnection and lowered only once it returns.
                    if (_isConnected == null || _isConnected == true)
                    {
                        _pivotTableManager.FailedConnection = true;
                        pivotCache.MakeConnection();
                        _pivotTableManager.FailedConnection = false;
                        _isConnected = true;
                    }

                }
                catch (COMException)
                {
                    _pivotTableManager.FailedConnection = true;
                    VividGlobals.GlobalProperties.LoadingMetadata = false;
                    _isConnected = false;
                    // Not a fatal error since it doesn't happen all the time    
                }
                catch (Exception)
                {
                    // Any other failure marks only this connection as failed and clears the
                    // manager flag, so other attempts through the manager are still allowed.
                    _pivotTableManager.FailedConnection = false;
                    _isConnected = false;
                }
            }

            // Only a recorded false stops here; null still goes on to read the string.
            if (_isConnected != null && (_isConnected == false))
            {
                return; // Can't get cube connection string if Excel doesn't know
            }

            Connection excelConnection = null;
            try
            {
                excelConnection = pivotCache.AdoConnection as Connection;
            }
            catch (Exception)
            {
                // If Excel cannot supply its ADO connection, the method ends and _connectionString
                // keeps its previous value.
                return;
            }

            pivotCache = _pivotTable.PivotCache();
            string connectionString = excelConnection.ConnectionString;

            bool stop = false;
            OleDBConnection oleDbConnection = null;

            // When we attempt to establish a connection, we get a group of Excel PivotCaches in a Microsoft.Office.Interop.Excel PivotTables
            // When we check the individual PivotCaches in that group, sometimes we get an RPC_E_CALL exception
            // Inside this exception block, we refresh and try again.
            while (!stop)
            {
                try
                {
                    // Calling WorkbookConnection checks if Excel is REALLY connected and returns an exception if not.
                    WorkbookConnection workbookConnection = pivotCache.WorkbookConnection;
                    oleDbConnection = workbookConnection.OleDBConnection;
                    stop = true;
                }
                catch (Exception)
                {
                    // Tell Excel to do a refresh.
                    pivotCache.WorkbookConnection.Refresh();
                }
            }

            // The lowercase check matches either locale key in any letter case; the Office UI
            // language id is appended only when the workbook connection asks for UI-language
            // results and the string names no locale yet.
            if (oleDbConnection.RetrieveInOfficeUILang && !connectionString.ToLower(CultureInfo.CurrentCulture).Contains("locale identifier=") && !connectionString.ToLower(CultureInfo.CurrentCulture).Contains("localeidentifier="))
            {
                connectionString += ";LocaleIdentifier=" + VividGlobals.VividAddIn.ApplicationInterface.LanguageSettings.GetLanguageId(AppLanguageId.UI);
            }

            var fileVersion = (AssemblyFileVersionAttribute)typeof(VividRibbon).Assembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true)[0];
            // Tags the session by appending an Application Name entry built from the assembly's
            // file version attribute.
            connectionString += string.Format(CultureInfo.CurrentCulture, ";Application Name=Ixvatro Vivid v{0}", fileVersion.Version);

            // Strip "integrated security" when connecting to an HTTP data source (just in case provider is someone other than msolap.2,
            // which should strip it out by itself)
            if (connectionString.ToLower(CultureInfo.CurrentCulture).IndexOf("data source=http", StringComparison.CurrentCulture) >= 0)
            {
                if (connectionString.ToLower(CultureInfo.CurrentCulture).IndexOf("integrated security=sspi;", StringComparison.CurrentCulture) >= 0)
                {
                    // Only the first occurrence is removed, and only when written with its
                    // trailing semicolon; the index comes from a lowercased copy, so the entry is
                    // found in any letter case.
                    connectionString = connectionString.Remove(connectionString.ToLower(CultureInfo.CurrentCulture).IndexOf("integrated security=sspi;", StringComparison.CurrentCulture), "integrated security=sspi;".Length);
                }
            }

            // Stored only at the end, so every early return above leaves the previous value in
            // place.
            _connectionString = connectionString;
        }

        /// <summary>
        /// Load information from the cube connection string regarding whether to impersonate a different user
        /// </summary>
        private void LoadImpersonationInformation()
        {
            var connectionStringParser = new ConnectionStringParser(_connectionString);

            // Impersonation is enabled only when a user key, either User Id or Uid, and a Password
            // are both present; otherwise _impersonate keeps its default false.
            if ((connectionStringParser.ContainsKey("User Id") || connectionStringParser.ContainsKey("Uid")))
            {
                if (connectionStringParser.ContainsKey("Password"))
                {
                    _impersonate = true;
                    // User Id takes precedence when both user keys exist.
                    _username = connectionStringParser.ContainsKey("User Id") ? connectionStringParser["User Id"] : connectionStringParser["Uid"];
                    _password = connectionStringParser["Password"];

                    int findDomain = _username.IndexOf('\\');
                    if (findDomain >= 0)
                    {
                        _domain = _username.Split('\\')[0];
                        _username = _username.Split('\\')[1];
                    }
                    else
                    {
                        _domain = connectionStringParser["Data Source"];
                    }

                }
            }
        }

        /// <summary>
        /// Load the cube and adomdconnection associted with this PivotTableExcel
        /// </summary>
        private void LoadCubeConnection()
        {
            if (_connection == null)
            {                
                // The string is reloaded only when it is missing and no failure is recorded;
                // _connection can still end up null if no string is found.
                if (_connectionString == null && !_pivotTableManager.FailedConnection)
                {
                    LoadCubeConnectionString();
                }
            
                _connection = LoadAdomdConnection();
            }
        }

        /// <summary>
        /// Create a new instance of AdomdConnection associated with this PivotTableExcel     
        /// </summary>
        /// <returns>a newly created instance of AdomdConnection</returns>
        private AdomdConnection LoadAdomdConnection()
        {
            AdomdConnection adomdConnection = null;

            // Fallback when the string was never loaded: the workbook's OLE DB connection text is
            // taken as is, without the locale, application name or HTTP rewriting done by
            // LoadCubeConnectionString.
            if (_connectionString == null && _pivotTable != null)
            {
                PivotCache pivotCache = _pivotTable.PivotCache();

                if (pivotCache != null
                    && pivotCache.WorkbookConnection != null
                    && pivotCache.WorkbookConnection.OleDBConnection != null)
                {
                    _connectionString = pivotCache.WorkbookConnection.OleDBConnection.Connection;
                }
            }
            
            if (_connectionString != null)
            {
                // If Connection string refers tabular data embedded in the spreadsheet, convert local data to a sandbox server connection.
                 if (Helper.IsEmbeddedDataSource(_connectionString))
                     {
                    // The rewrite is stored back into _connectionString, so later calls start from
                    // the sandbox form.
                    _connectionString = GetSandboxConnectionString(_connectionString);
                     }

                // A new AdomdConnection is created on every call and is not opened here; the
                // caller owns it.
                adomdConnection = new AdomdConnection(ModifyStringForPowerPivot(_connectionString));
            }

            return adomdConnection;
        }

        internal static string GetSandboxConnectionString(string connectionString)
        {
            // Parsing with OleDbConnectionStringBuilder lets keys be replaced by name: the key
            // literally named OLEDB;Provider is removed, Provider becomes MSOLAP and Location
            // points at the workbook's full path.
            var workBookConnectionBuilder = new OleDbConnectionStringBuilder(connectionString);
            workBookConnectionBuilder.Remove("OLEDB;Provider");
            workBookConnectionBuilder.Provider = "MSOLAP";

            // Uses whichever workbook is active at call time, not necessarily the one holding the
            // pivot table.
            workBookConnectionBuilder.Add("Location", Globals.ThisAddIn.Application.ActiveWorkbook.FullName);

           return workBookConnectionBuilder.ToString();
        }

        /// <summary>
        /// Establish the connection to this PivotTableExcel
        /// </summary>
        /// <returns>if the connection was established</returns>
        private bool OpenCubeConnection()
        {
            // There is nothing to open when no connection string could be found.
            if (_connection == null)
            {
                return false;
            }

            try
            {
                if (_connection.State != ConnectionState.Open)
                {
                    // The impersonation scope covers only the Open call and uses the credentials
                    // parsed by LoadImpersonationInformation.
                    if (_impersonate)
                    {
                        using (new Impersonator(_username, _domain, _password))
                        {
                            _connection.Open();
                        }
                    }
                    else
                    {
                        _connection.Open();
                    }
                }
            }
            catch (Exception)
            {
                // Any failure while opening is reported only as false; the exception is not passed
                // on.
                return false;
            }

            // Also true when the connection was already open.
            return true;
        }

        /// <summary>
        /// Ensure that this PivotTableExcel is connected
        /// </summary>
        /// <returns>if the connection is open or not</returns>
        public bool EnsureOpen()
        {
            // Null counts as usable, so connections that never needed MakeConnection can still be
            // opened; a recorded false returns false without trying.
            if (this.IsConnected == true || this.IsConnected == null)
            {
                LoadCubeConnection();
                return OpenCubeConnection();
            }

            return false;
        }

        /// <summary>
        /// Return whether we're validly connected to this PivotTableExcel
        /// </summary>
        /// <value>If we are connected to this PivotTableExcel</value>
        public bool? IsConnected
        {
            get
            {
                return _isConnected;
            }
        }


        public CubeDef PivotTableCubeDef
        {
            get
            {
                // A found cube is cached; a null result from Find is not, so the next read queries
                // again.
                if (_cubeDef != null)
                {
                    return _cubeDef;
                }

                // Each uncached read builds a new connection and opens it directly, without the
                // Impersonator used by OpenCubeConnection, so an Open failure throws to the
                // caller.
                AdomdConnection connection = FreshPivotTableAdomdConnection;
                if (connection == null)
                {
                    return null;
                }
                connection.Open();

                if (_pivotTableCommandText == null)
                {
                    // Refilled after ClearConnectionString, which nulls the command text.
                    _pivotTableCommandText = Convert.ToString(_pivotTable.PivotCache().CommandText, CultureInfo.CurrentCulture);
                }

                _cubeDef = connection.Cubes.Find(_pivotTableCommandText);
                if (_cubeDef == null)
                {
                    connection.Dispose();
                }
                return _cubeDef;
            }
        }

        /// <summary>
        /// Return the AdomdConnection currently associated with this PivotTableExcel
        /// </summary>
        public AdomdConnection PivotTableAdomdConnection
        {
            // Null until LoadCubeConnection has found a connection string.
            get { return _connection; }
        }

        /// <summary>
        /// Create a new instance of AdomdConnection and return it associated with this PivotTableExcel
        /// </summary>
        public AdomdConnection FreshPivotTableAdomdConnection
        {
            get
            {
                // A recorded false returns null; null or true carries on.
                if (this.IsConnected != null)
                {
                    if (!this.IsConnected.Value)
                    {
                        return null;
                    }

                }

                if (_connectionString == null)
                {
                    LoadCubeConnectionString();
                }

                if (_connectionString == null)
                {
                    return null;
                }

                // Returns a new, unopened connection on each read, which the caller must dispose.
                return this.LoadAdomdConnection();
            }
        }

        /// <summary>
        /// Take the required actions to make the connection string PowerPivot friendly
        /// </summary>
        /// <param name="connectionString">Connection string from PivotTable</param>
        /// <returns>PowerPivot friendly connection string or the same connection string if the check fails</returns>
        private static string ModifyStringForPowerPivot(string connectionString)
        {
            // Only strings mentioning .xlsx are changed, and only when a Data Source Version
            // setting is present.
            if (connectionString.IndexOf(".xlsx", 0, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                int startIndex = connectionString.IndexOf("Data Source Version", 0, StringComparison.OrdinalIgnoreCase);

                if (startIndex >= 0)
                {
                    // Searches backwards from just past the key for the semicolon that precedes
                    // it; with none before it, removal starts at index 0.
                    int endIndex = connectionString.LastIndexOf(';', startIndex + 1, startIndex + 1);
                    if (endIndex == -1)
                    {
                        endIndex = 0;
                    }

                    int finalIndex = connectionString.IndexOf(';', startIndex);

                    if (finalIndex == -1)
                    {
                        finalIndex = connectionString.Length;
                    }

                    // For A=1;Data Source Version=3;B=2, startIndex is 4, endIndex 3 and
                    // finalIndex 25, so characters 3 to 24 go and A=1;B=2 remains.
                    connectionString = connectionString.Remove(endIndex, finalIndex - endIndex);
                }
            }

            return connectionString;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the stored connection is disposed; connections handed out by
                // FreshPivotTableAdomdConnection and PivotTableCubeDef are not tracked here.
                if (_connection != null)
                    _connection.Dispose();
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
