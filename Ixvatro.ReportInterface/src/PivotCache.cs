/*
 * Abstract wrapper for a pivot cache, the data source from which pivot tables are created, bound
 * by Initialize. Connection, CommandText, CommandType, MaintainConnection and RefreshOnFileOpen
 * are settable connection details. IsConnected, IsOlap, Index, AdoConnection and
 * WorkbookConnection are read-only state. PivotCaches.Create returns instances, and
 * CreatePivotTable builds a pivot table from the cache at a destination range.
 */
using System;
using System.Runtime.InteropServices;

namespace Ixvatro.ReportInterface
{
    /// <summary>
    /// Implements the PivotCache class
    /// </summary>
    public abstract class PivotCache
    {
        /// <summary>
        /// Initializes the specified pivot cache.
        /// </summary>
        public abstract PivotCache Initialize(object pivotCache);

        public abstract bool IsConnected
        {
            get;
        }

        public abstract bool IsOlap
        {
            get;
        }

        public abstract bool MaintainConnection
        {
            get;
            set;
        }

        public abstract WorkbookConnection WorkbookConnection
        {
            get;
        }

        /// <summary>
        /// Gets or sets additional OLEDB provider code.
        /// <br/><br/>
        /// To access the generic native class, cast the return
        /// value to the Type Microsoft.Office.Interop.Excel.OLEDBConnection.
        /// </summary>
        /// <value>
        /// ADOConnection.
        /// </value>
        public abstract object AdoConnection
        {
            get;
        }

        public abstract string CommandText
        {
            get;
            set;
        }

        public abstract CmdType CommandType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the connection string.
        /// <br/><br/>
        /// To access the generic native class, cast the return
        /// value to the Type Microsoft.Office.Interop.Excel.OLEDBConnection.
        /// </summary>
        /// <value>
        /// Connection string.
        /// </value>
        public abstract object Connection
        {
            get;
            set;
        }

        public abstract int Index
        {
            get;
        }

        public abstract bool RefreshOnFileOpen
        {
            get;
            set;
        }

        /// <summary>
        /// MakeConnection returns nothing, so callers check the outcome through IsConnected.
        /// </summary>
        public abstract void MakeConnection();

        /// <summary>
        /// Only tableDestination is required, since tableName, readData and defaultVersion are
        /// marked [Optional]. readData is nullable, so null is a possible value alongside true and
        /// false.
        /// </summary>
        public abstract PivotTable CreatePivotTable
        (
            [In]   Range tableDestination,
            [In, Optional] String tableName,
            [In, Optional] Boolean? readData,
            [In, Optional] Object defaultVersion
        );
    }
}
