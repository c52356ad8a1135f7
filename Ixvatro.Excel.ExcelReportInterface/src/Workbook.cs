/*
 * Wraps a single host workbook for the report interface. The workbook is passed to the constructor
 * or set later through Initialize, which replaces the stored reference. Collection and sheet
 * properties build a new adapter over the matching host collection on every read. Save, close and
 * property calls are forwarded directly, with null optional arguments turned into the host's
 * missing marker. With no workbook stored, getters give null or false and actions do nothing,
 * except BuiltinDocumentProperties, which throws. Equality is based on the wrapped workbook, so
 * separate adapters over it can be compared.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Ixvatro.Excel.ExcelReportInterface
{
    using Excel = Microsoft.Office.Interop.Excel;

    public class Workbook : Ixvatro.ReportInterface.Workbook
    {
        #region Constructor

        public Workbook(Excel.Workbook workbook)
        {
            _workbook = workbook;
        }

        #endregion

        /// <summary>
        /// Host workbook being wrapped. It is null when the constructor got null, or when
        /// Initialize got null or an object that is not a workbook.
        /// </summary>
        private Excel.Workbook _workbook;

        #region Loading

        /// <summary>
        /// An argument that is not a host workbook is cast to null, which puts every member on its
        /// unloaded branch. The value given to the constructor is overwritten.
        /// </summary>
        public sealed override ReportInterface.Workbook Initialize(object workbook)
        {
            _workbook = workbook as Excel.Workbook;

            return this;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Raw host workbook, or null when unloaded. This is the only public member that is not
        /// part of the report interface.
        /// </summary>
        public Excel.Workbook ExcelWorkbook
        {
            get { return _workbook; }
        }

        public override ReportInterface.CustomXmlParts CustomXmlParts
        {
            get
            {
                if (_workbook != null)
                {
                    return new ExcelReportInterface.CustomXmlParts(_workbook.CustomXMLParts);
                }
                return null;
            }
        }

        public override ReportInterface.Worksheet ActiveSheet
        {
            get
            {
                return (_workbook != null) ? new ExcelReportInterface.Worksheet(_workbook.ActiveSheet as Excel.Worksheet) : null;
            }
        }

        public override string Codename
        {
            get
            {
                return (_workbook != null) ? _workbook.CodeName : null;
            }
            // Codename, FullName, Name, Path and Names are read-only through this adapter, because
            // their setters always throw NotSupportedException.
            set { throw new NotSupportedException(); }
        }

        public override ReportInterface.Connections Connections
        {
            get
            {
                if (_workbook == null) { return null; }
                return new ExcelReportInterface.Connections(_workbook.Connections);
            }
        }

        public override string FullName
        {
            get
            {
                return (_workbook != null) ? _workbook.FullName : null;
            }
            set { throw new NotSupportedException(); }
        }

        public override string Name
        {
            get
            {
                return (_workbook != null) ? _workbook.Name : null;
            }
            set { throw new NotSupportedException(); }
        }

        public override ReportInterface.Names Names
        {
            get
            {
                if (_workbook == null) { return null; }
                return new ExcelReportInterface.Names(_workbook.Names);
            }
            set { throw new NotSupportedException("Names has no setter"); }
        }

        public override string Path
        {
            get
            {
                return (_workbook != null) ? _workbook.Path : null;
            }
            set { throw new NotSupportedException(); }
        }

        public override ReportInterface.SlicerCaches SlicerCaches
        {
            get
            {
                if (_workbook == null) { return null; }
                return new SlicerCaches(_workbook.SlicerCaches);
            }
        }

        #endregion

        #region Public Methods

        public override void SaveAs(string fileName, string fileFormat, string password, string writeResPassword, bool? readOnlyRecommended,
            bool? createBackup, ReportInterface.SaveAsAccessMode accessMode, ReportInterface.SaveConflictResolution? conflictResolution, 
            bool? addToMru, object textCodePage, object textVisualLayout, bool? local)
        {
            if (_workbook != null)
            {
                // Every null reference, and every nullable without a value, becomes Type.Missing
                // so the host uses its default for that argument. accessMode is not optional here
                // and is always converted through EnumMapper. For example, SaveAs with only a file
                // name set sends that name and leaves the format and every other option to the
                // host.
                _workbook.SaveAs(fileName ?? Type.Missing,
                                    fileFormat ?? Type.Missing, password ?? Type.Missing,
                                    writeResPassword ?? Type.Missing,
                                    readOnlyRecommended.HasValue ? (object)readOnlyRecommended.GetValueOrDefault() : Type.Missing,
                                    createBackup.HasValue ? (object)createBackup.GetValueOrDefault() : Type.Missing,
                                    EnumMapper.SaveAsAccessModeToXlSaveAsAccessMode(accessMode),
                                    conflictResolution.HasValue ? (object)conflictResolution.GetValueOrDefault() : Type.Missing,
                                    addToMru.HasValue ? (object)addToMru.GetValueOrDefault() : Type.Missing,
                                    textCodePage ?? Type.Missing, textVisualLayout ?? Type.Missing, 
                                    local.HasValue ? (object)local.GetValueOrDefault() : Type.Missing);
            }
       }

        public override void SaveCopyAs(string fileName)
        {
            if (_workbook != null)
            {
                // A null file name is sent as Type.Missing rather than as null.
                _workbook.SaveCopyAs(fileName ?? Type.Missing);
            }
        }

        public override void Close()
        {
            if(_workbook != null)
            {
                // All three of the host's Close arguments are left missing, so the host decides
                // whether to save changes and may prompt the user.
                _workbook.Close(Missing.Value, Missing.Value, Missing.Value);
            }
        }

        public override void Save()
        {
            if(_workbook != null)
            {
                _workbook.Save();
            }
        }

        public override bool Saved
        {
            get
            {
                // An unloaded adapter reports false, the same answer as a workbook with unsaved
                // changes.
                return (_workbook != null && _workbook.Saved);
            }
            set
            {
                if (_workbook != null)
                {
                    _workbook.Saved = value;
                }
            }
        }

        public override ReportInterface.Sheets Sheets
        {
            get
            {
                if (_workbook == null) { return null; }

                // Sheets and Worksheets both wrap the host's Worksheets collection, so they give
                // the same content and neither includes chart sheets.
                return new ExcelReportInterface.Sheets(_workbook.Worksheets);
            }
        }

        public override bool ShowPivotTableFieldList
        {
            get { return _workbook != null && _workbook.ShowPivotTableFieldList; }
            set
            {
                if (_workbook != null)
                {
                    _workbook.ShowPivotTableFieldList = value;
                }
            }
        }

        public override ReportInterface.Sheets Worksheets
        {
            get
            {
                if (_workbook == null) { return null; }

                return new ExcelReportInterface.Sheets(_workbook.Worksheets);
            }
        }

        public override ReportInterface.PivotCaches PivotCaches()
        {
            if (_workbook == null) { return null; }

            return new ExcelReportInterface.PivotCaches(_workbook.PivotCaches());
        }

        public override ReportInterface.IconSets IconSets
        {
            get
            {
                if (_workbook == null) { return null; }

                return new ExcelReportInterface.IconSets(_workbook.IconSets);
            }
        }

        public override ReportInterface.DocumentProperties BuiltinDocumentProperties
        {
            get
            {
                // Unlike the other getters, this one throws when no workbook is loaded. The host
                // object is cast to the Office core DocumentProperties type, so an object of
                // another type becomes an adapter around null.
                if (_workbook == null) { throw new ArgumentException("Workbook"); }

                return new ExcelReportInterface.DocumentProperties(_workbook.BuiltinDocumentProperties as Microsoft.Office.Core.DocumentProperties);
            }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) { return true; }
            if (_workbook == null || obj == null) { return false; }
            // Two adapters are equal when they wrap the same host workbook. An unloaded adapter
            // is equal only to itself.
            Workbook other = obj as Workbook;
            if (other == null) { return false; }
            return _workbook.Equals(other._workbook);
        }

        public override int GetHashCode()
        {
            // An unloaded adapter falls back to object identity hashing, so each one has its own
            // code.
            if (_workbook == null) { return base.GetHashCode(); }
            return _workbook.GetHashCode();
        }
        #endregion
    }
}
