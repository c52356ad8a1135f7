/*
 * Exposes an Office OLE DB connection's command text, command type, connection string and
 * UI-language retrieval flag through the reporting interface. The Office object is fixed at
 * construction in a readonly field. Getters throw ArgumentException when that object is null,
 * while setters then do nothing, so a wrapper over null can be written to without error but cannot
 * be read.
 */
using System;

namespace Ixvatro.Excel.ExcelReportInterface
{
    /// <summary>
    /// Represents an OLEDB connection.
    /// </summary>
    public class OleDBConnection : Ixvatro.ReportInterface.OleDBConnection
    {
        /// <summary>
        /// Readonly and set only by the constructor, so a wrapper stays bound to one connection for
        /// its whole lifetime.
        /// </summary>
        private readonly Microsoft.Office.Interop.Excel.OLEDBConnection _oleDBConnection;

        /// <summary>
        /// Initializes a new instance of the OleDbConnection class.
        /// </summary>
        /// <param name="oleDBConnection">A Excel.OLEDBConnection object used to create a new instance.</param>
        public OleDBConnection(Microsoft.Office.Interop.Excel.OLEDBConnection oleDBConnection)
        {
            _oleDBConnection = oleDBConnection;
        }

        public override Ixvatro.ReportInterface.OleDBConnection Initialize(object oleDBConnection)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets or sets a System.String value indicating the Command Text property in a OleDbConnection.
        /// </summary>
        /// <value>
        /// The Command Text property in a OleDbConnection.
        /// </value>
        public override string CommandText
        {
            get
            {
                if (_oleDBConnection == null)
                {
                    // The exception message is just the type name, and the same check and message
                    // repeat in every getter below.
                    throw new ArgumentException("OleDBConnection");
                }
                // Office returns CommandText as an object; the as cast gives null instead of
                // throwing when that object is not a string.
                return _oleDBConnection.CommandText as string;
            }
            set
            {
                if (_oleDBConnection != null)
                {
                    _oleDBConnection.CommandText = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the CommandType property in a OleDbConnection.
        /// </summary>
        /// <value>
        /// The CommandType property in a OleDbConnection.
        /// </value>
        public override Ixvatro.ReportInterface.CmdType CommandType
        {
            get
            {
                if (_oleDBConnection == null)
                {
                    throw new ArgumentException("OleDBConnection");
                }
                // EnumMapper converts the Office command type enum into the reporting interface's
                // CmdType.
                return EnumMapper.XlCmdTypeToCmdType(_oleDBConnection.CommandType);
            }
            set
            {
                if (_oleDBConnection != null)
                {
                    _oleDBConnection.CommandType = EnumMapper.CmdTypeToXlCmdType(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets a System.String value indicating the Connection property in a OleDbConnection.
        /// </summary>
        /// <value>
        /// The Connection property in a OleDbConnection.
        /// </value>
        public override string Connection
        {
            get
            {
                if (_oleDBConnection == null)
                {
                    throw new ArgumentException("OleDBConnection");
                }
                // The connection value also comes back as an object, so a non-string value reads
                // as null.
                return _oleDBConnection.Connection as string;
            }
            set
            {
                if (_oleDBConnection != null)
                {
                    _oleDBConnection.Connection = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a System.Boolean value indicating whether the connection queries for data in  the office language.
        /// </summary>
        /// <value>
        /// An indication as to whether the connection queries for data in the office language.
        /// </value>
        public override bool RetrieveInOfficeUILang
        {
            get
            {
                if (_oleDBConnection == null)
                {
                    throw new ArgumentException("OleDBConnection");
                }
                return _oleDBConnection.RetrieveInOfficeUILang;
            }
            set
            {
                if (_oleDBConnection != null)
                {
                    _oleDBConnection.RetrieveInOfficeUILang = value;
                }
            }
        }
    }
}
