/*
 * Wraps an interop workbook connection and exposes its description, name, OLE DB connection and
 * refresh through the report interface. Getters throw ArgumentException when no connection was
 * supplied, while the setters and Refresh silently do nothing. ExcelWorkbookConnection hands the
 * raw interop object to other adapters in this layer. PivotCaches.Create uses it to pass the
 * connection to the interop call. Instances come only from the constructor, because Initialize is
 * unsupported.
 */
using System;

namespace Ixvatro.Excel.ExcelReportInterface
{
    public class WorkbookConnection : Ixvatro.ReportInterface.WorkbookConnection
    {
        private readonly Microsoft.Office.Interop.Excel.WorkbookConnection _workbookConnection;

        /// <summary>
        ///     Gets an underlying <see cref="Microsoft.Office.Interop.Excel.WorkbookConnection" /> object to this class. This is
        ///     useful
        ///     for internal classes that don't need to be public that need to get the underlying
        ///     <see cref="Microsoft.Office.Interop.Excel.WorkbookConnection" />.
        /// </summary>
        internal Microsoft.Office.Interop.Excel.WorkbookConnection ExcelWorkbookConnection
        {
            get { return _workbookConnection; }
        }

        public WorkbookConnection(Microsoft.Office.Interop.Excel.WorkbookConnection workbookConnection)
        {
            _workbookConnection = workbookConnection;
        }

        public override Ixvatro.ReportInterface.WorkbookConnection Initialize(object workbookConnection)
        {
            // Rejects late initialization, so the wrapped connection is fixed at construction.
            throw new NotSupportedException();
        }

        public override string Description
        {
            // string
            get
            {
                if (_workbookConnection == null) throw new ArgumentException("WorkbookConnection");
                return _workbookConnection.Description;
            }
            set
            {
                if (_workbookConnection != null) _workbookConnection.Description = value;
            }
        }

        public override string Name
        {
            // string
            get
            {
                if (_workbookConnection == null) throw new ArgumentException("WorkbookConnection");
                return _workbookConnection.Name;
            }
            set
            {
                if (_workbookConnection != null) _workbookConnection.Name = value;
            }
        }

        public override Ixvatro.ReportInterface.OleDBConnection OleDBConnection
        {
            get
            {
                if (_workbookConnection == null) throw new ArgumentException("WorkbookConnection");
                // Builds a new OleDBConnection wrapper on every read, so two reads never return
                // the same wrapper instance.
                return new OleDBConnection(_workbookConnection.OLEDBConnection);
            }
        }

        public override void Refresh()
        {
            if (_workbookConnection != null) _workbookConnection.Refresh();
        }
    }
}
