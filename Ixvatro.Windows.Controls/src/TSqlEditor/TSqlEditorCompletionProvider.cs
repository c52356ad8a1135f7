/*
 * Supplies SQL completion lists to the syntax editor by calling into a parser assembly that is
 * located and bound at run time through reflection. The constructor looks up two static methods by
 * name and exact signature. ConnectToServer calls the first to obtain a connection-specific
 * object. RequestSession passes that object back to the second, together with the document's parse
 * data, the database name and the caret position. If the assembly or either method is missing, or
 * any reflected call throws, completion reports no session.
 */
namespace Ixvatro.Windows.Controls.TSqlEditor
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Reflection;
    using ActiproSoftware.Text;
    using ActiproSoftware.Text.Parsing;
    using ActiproSoftware.Text.Utility;
    using ActiproSoftware.Windows.Controls.SyntaxEditor;
    using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
    using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
    using Ixvatro.Utility.Files;

    public class TSqlEditorCompletionProvider : ICompletionProvider
    {
        private string _sqlDatabase;
        /// <summary>
        /// Opaque object returned by the reflected Connect call and handed back unchanged on every
        /// RequestSession.
        /// </summary>
        private object _binder;
        private readonly MethodInfo _connectMethodInfo;
        private readonly MethodInfo _requestSessionMethodInfo;
        /// <summary>
        /// Cleared for good by the first exception from either reflected call. After that, both
        /// calls are skipped for the life of this instance.
        /// </summary>
        private bool _canInvoke = true;

        public TSqlEditorCompletionProvider()
        {
            Assembly assembly = PathResolver.GetAssembly(string.Empty, Assembly.GetExecutingAssembly(), "SqlParser.dll", null, false);
            if (assembly != null)
            {
                Type sqlCompletionProviderType = assembly.GetType("Ixvatro.SqlParser.SqlCompletionProvider");
                if (sqlCompletionProviderType != null)
                {
                    // The lookups require exact parameter types. A mismatch leaves the MethodInfo
                    // null, which disables that call without an error.
                    _connectMethodInfo = sqlCompletionProviderType.GetMethod("Connect", new Type[] { typeof(SqlConnection) });
                    _requestSessionMethodInfo = sqlCompletionProviderType.GetMethod(
                                                    "RequestSession", 
                                                    new Type[] 
                                                    { 
                                                        typeof(CompletionSession), 
                                                        typeof(IParseData), 
                                                        typeof(string), 
                                                        typeof(object), 
                                                        typeof(int), 
                                                        typeof(int) 
                                                    });
                }
            }
        }

        public void ConnectToServer(string connectionString)
        {
            if (!string.IsNullOrWhiteSpace(connectionString))
            {
                SqlConnection sqlConnection = null;
                // A malformed connection string makes the constructor throw. The exception is
                // swallowed and the call then does nothing.
                try
                {
                    sqlConnection = new SqlConnection(connectionString);
                }
                catch (Exception) { }
                
                if (sqlConnection != null)
                {
                    // The database name is taken from the connection string. The connection is not
                    // opened here, only passed to Connect.
                    _sqlDatabase = sqlConnection.Database;
                    if (_connectMethodInfo != null && _canInvoke)
                    {
                        try
                        {
                            // The target is null, so Connect is called as a static method.
                            _binder = _connectMethodInfo.Invoke(null, new object[] { sqlConnection });
                        }
                        catch
                        {
                            _canInvoke = false;
                        }
                    }
                }
            }
        }

        public bool RequestSession(IEditorView view, bool canCommitWithoutPopup)
        {
            TextPosition caretPosition = view.SyntaxEditor.Caret.Position;
            int line = caretPosition.Line;
            int character = view.SyntaxEditor.Caret.Position.Character;
            CompletionSession session = new CompletionSession();
            // Case-insensitive matching is added to the defaults. Adding '.' to the allowed
            // characters lets it be typed without ending the session, so qualified names can be
            // completed.
            session.MatchOptions = session.MatchOptions | CompletionMatchOptions.IsCaseInsensitive;
            session.AllowedCharacters.Add('.');
            session.CanCommitWithoutPopup = false;
            if (_requestSessionMethodInfo != null && _canInvoke)
            {
                try
                {
                    // The reflected method fills the session and returns whether there is anything
                    // to show. Only then is the session opened, as a zero-length range at the end
                    // of the selection.
                    if ((bool)_requestSessionMethodInfo.Invoke(
                                    null, 
                                    new object[] 
                                    { 
                                        session, 
                                        view.SyntaxEditor.Document.ParseData, 
                                        _sqlDatabase,
                                        _binder,
                                        line,
                                        character
                                    }))
                    {
                        session.Open(view, new TextRange(view.Selection.EndOffset));
                        return true;
                    }
                }
                catch
                {
                    _canInvoke = false;
                }
            }
            return false;
        }

        public IEnumerable<Ordering> Orderings
        {
            get
            {
                return null;
            }
        }

        public string Key
        {
            get
            {
                return "TSqlEditor";
            }
        }
    }
}
