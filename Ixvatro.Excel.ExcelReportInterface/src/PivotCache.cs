/*
 * Adapts an Excel interop pivot cache to the reporting interface. The cache is fixed at
 * construction because the field is readonly and Initialize is unsupported. With no cache, members
 * act in one of three ways: some getters return sentinels such as -1, null or CmdType.CmdSql;
 * IsConnected, IsOlap, MaintainConnection and WorkbookConnection throw; and RefreshOnFileOpen
 * reads the field without any guard. CreatePivotTable turns a report-level Range into an interop
 * range and maps the version enum before asking Excel to build the table.
 */
using System;
using System.Reflection;
using R = Ixvatro.ReportInterface;
using M = Microsoft.Office.Interop.Excel;

namespace Ixvatro.Excel.ExcelReportInterface
{
    public class PivotCache : R.PivotCache
    {
        public PivotCache(M.PivotCache pivotCache)
        {
            _pivotCache = pivotCache;
        }

        /// <summary>
        /// Raw interop cache for other wrappers in this assembly.
        /// </summary>
        internal M.PivotCache ExcelPivotCache
        {
            get { return this._pivotCache; }
        }

        /// <summary>
        /// Has no null guard, so reading or writing this with no cache fails on the null field.
        /// </summary>
        public override bool RefreshOnFileOpen
        {
            get
            {
                return _pivotCache.RefreshOnFileOpen;
            }
            set
            {
                _pivotCache.RefreshOnFileOpen = value;
            }
        }

        /// <summary>
        /// Returns -1 when nothing is wrapped, which no real cache index matches.
        /// </summary>
        public override Int32 Index
        {
            get
            {
                if (_pivotCache == null)
                    return -1;

                return _pivotCache.Index;
            }
        }

        /// <summary>
        /// Throws because the wrapped cache cannot be replaced after construction.
        /// </summary>
        public override R.PivotCache Initialize(object pivotCache)
        {
            throw new NotSupportedException();
        }

        public override bool IsConnected
        {
            get
            {
                if (_pivotCache == null)
                    throw new ArgumentException("PivotCache");

                return _pivotCache.IsConnected;
            }
        }

        /// <summary>
        /// This getter throws InvalidOperationException, where its neighbours throw
        /// ArgumentException.
        /// </summary>
        public override bool IsOlap
        {
            get
            {
                if (_pivotCache == null)
                    throw new InvalidOperationException("No pivot cache object");

                return _pivotCache.OLAP;
            }
        }

        /// <summary>
        /// The getter throws when no cache is wrapped, but the setter silently does nothing.
        /// </summary>
        public override bool MaintainConnection
        {
            get
            {
                if (_pivotCache == null)
                    throw new ArgumentException("PivotCache");

                return _pivotCache.MaintainConnection;
            }
            set
            {
                if (_pivotCache == null)
                    return;

                _pivotCache.MaintainConnection = value;
            }
        }

        public override R.WorkbookConnection WorkbookConnection
        {
            get
            {
                if (_pivotCache == null)
                    throw new ArgumentException("PivotCache");

                return new WorkbookConnection(_pivotCache.WorkbookConnection);
            }
        }

        public override object AdoConnection
        {
            get
            {
                if (_pivotCache == null)
                    return null;

                return _pivotCache.ADOConnection;
            }
        }

        /// <summary>
        /// Excel types CommandText as object, so a value that is not a string reads as null here.
        /// </summary>
        public override string CommandText
        {
            get
            {
                if (_pivotCache == null)
                    return null;

                return _pivotCache.CommandText as string;
            }
            set
            {
                if (_pivotCache == null)
                    return;

                _pivotCache.CommandText = value;
            }
        }

        /// <summary>
        /// Reports SQL when nothing is wrapped; otherwise the Excel value is mapped through
        /// EnumMapper in both directions.
        /// </summary>
        public override R.CmdType CommandType
        {
            get
            {
                if (_pivotCache == null)
                    return R.CmdType.CmdSql;

                return EnumMapper.XlCmdTypeToCmdType(_pivotCache.CommandType);
            }
            set
            {
                if (_pivotCache == null)
                    return;

                _pivotCache.CommandType = EnumMapper.CmdTypeToXlCmdType(value);
            }
        }

        public override object Connection
        {
            get
            {
                if (_pivotCache == null)
                    return null;

                return _pivotCache.Connection;
            }
            set
            {
                if (_pivotCache == null)
                    return;

                _pivotCache.Connection = value;
            }
        }

        public override void MakeConnection()
        {
            if (_pivotCache == null)
                return;

            _pivotCache.MakeConnection();
        }

        /// <summary>
        /// Returns null if there is no cache, or if the destination is not this assembly's Range
        /// wrapper, since the interop range is taken from it. A null tableName or readData becomes
        /// Missing.Value. A non-null defaultVersion must be a PivotTableVersionList, or the cast
        /// throws, before EnumMapper converts it.
        /// </summary>
        public override R.PivotTable CreatePivotTable(R.Range tableDestination, string tableName, bool? readData, object defaultVersion)
        {
            if(_pivotCache == null)
                return null;

            Range destination = tableDestination as Range;
            if(destination == null)
                return null;

            return new PivotTable(_pivotCache.CreatePivotTable(destination.ExcelRange, (object)tableName ?? Missing.Value, (object)readData ?? Missing.Value, defaultVersion != null ? EnumMapper.VersionListToXlVersionList((R.PivotTableVersionList) defaultVersion) : (Object) Missing.Value));
        }

        private readonly M.PivotCache _pivotCache;
    }
}
