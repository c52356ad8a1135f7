/*
 * OLE DB connection settings: command text, a CmdType that sets how that text is read, the
 * connection string, and a UI-language flag.
 */
namespace Ixvatro.ReportInterface
{
    public abstract class OleDBConnection
    {
        public abstract OleDBConnection Initialize(object oleDBConnection);
        public abstract string CommandText { get; set; }
        public abstract CmdType CommandType { get; set; }
        public abstract string Connection { get; set; }
        public abstract bool RetrieveInOfficeUILang { get; set; }
    }
}
