/*
 * Adapts one Excel interop pivot table to the reporting layer's abstract PivotTable, so callers
 * work with Ixvatro wrapper types instead of Excel objects. Every member reads or writes through
 * the single wrapped object held in _pivotTable, which is set either by the constructor or by
 * Initialize. Child objects such as fields, cube fields, caches, ranges, axes and slicers are
 * wrapped anew on each access. When no table is wrapped, most members fall back to a fixed default
 * such as null, false, true or -1, while Parent and AddDataField throw instead. Many getters also
 * catch any Excel exception and turn it into null or false.
 */
using System;
using Excel = Microsoft.Office.Interop.Excel;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Core;
using _Excel = Microsoft.Office.Interop.Excel;

namespace Ixvatro.Excel.ExcelReportInterface
{
    public class PivotTable : Ixvatro.ReportInterface.PivotTable
    {
        /// <summary>
        /// The only state of the wrapper. It is null when the constructor or Initialize was given
        /// null or something other than an Excel pivot table, which puts every member on its
        /// fallback path.
        /// </summary>
        private _Excel.PivotTable _pivotTable;

        /// <summary>
        /// Exposes the raw interop object so other wrappers can hand it back to Excel calls.
        /// </summary>
        public Microsoft.Office.Interop.Excel.PivotTable PivotTableExcel
        {
            get { return _pivotTable; }
        }

        /// <summary>
        /// A null argument is accepted and leads to the same fallbacks as an uninitialized wrapper.
        /// </summary>
        public PivotTable(Microsoft.Office.Interop.Excel.PivotTable pivotTable)
        {
            _pivotTable = pivotTable;
        }

        public override Ixvatro.ReportInterface.Worksheet Parent
        {
            get
            {
                // Unlike most members, a missing table is an error here rather than a null result.
                if (_pivotTable == null)
                {
                    throw new ArgumentException("PivotTable");
                }

                // The parent is cast with as, so if Excel reports a parent that is not a
                // worksheet, the new Worksheet wrapper receives null.
                return new Ixvatro.Excel.ExcelReportInterface.Worksheet(_pivotTable.Parent as Microsoft.Office.Interop.Excel.Worksheet);
            }
        }
        
        /// <summary>
        /// Initializes the PivotTable.
        /// </summary>
        public sealed override Ixvatro.ReportInterface.PivotTable Initialize(object pivotTable)
        {
            // The as cast never throws, so any other argument type silently sets the field to
            // null. Returning this lets creation and initialization be chained.
            _pivotTable = pivotTable as Microsoft.Office.Interop.Excel.PivotTable;

            return this;
        }


        /// <summary>
        /// PivotTable Slicers
        /// </summary>
        public override Ixvatro.ReportInterface.Slicers Slicers
        {
            get
            {
                // Any exception while reading slicers, including the one raised when _pivotTable
                // is null, yields null instead of propagating.
                try
                {
                    return new Ixvatro.Excel.ExcelReportInterface.Slicers(_pivotTable.Slicers);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Checks if the pivot tables is the same.
        /// </summary>
        public override bool Same(Ixvatro.ReportInterface.PivotTable pivotTable)
        {
            // A null or non-Excel argument becomes null here, and the resulting null dereference
            // inside the try is caught and reported as false.
            PivotTable excelPivotTable = pivotTable as PivotTable;

            try
            {
                // Two tables are the same when their names, their worksheets' names and those
                // worksheets' parents' (the workbooks') names all match. For example, PivotTable1
                // on Sheet1 of Book1 matches only another PivotTable1 on Sheet1 of Book1. Any COM
                // or null error during the comparison falls through to false.
                if (_pivotTable.Name == excelPivotTable._pivotTable.Name && _pivotTable.Parent.Name == excelPivotTable._pivotTable.Parent.Name && _pivotTable.Parent.Parent.Name == excelPivotTable._pivotTable.Parent.Parent.Name)
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Checks if two PivotTables are equal
        /// </summary>
        public override bool Equals(object obj)
        {
            // Two wrappers are equal when they hold the same interop object. A wrapper holding no
            // table equals only itself.
            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }

            PivotTable other = obj as PivotTable;
            if (_pivotTable == null || other == null)
            {
                return false;
            }

            return object.ReferenceEquals(_pivotTable, other._pivotTable);
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        public override int GetHashCode()
        {
            // Without a wrapped table, the hash falls back to the object's base hash.
            if (_pivotTable == null)
            {
                return base.GetHashCode();
            }

            // Otherwise the hash is that of the interop object, so two wrappers around the same
            // reference hash alike.
            return _pivotTable.GetHashCode();
        }

        /// <summary>
        /// Gets or sets the tag.
        /// </summary>
        public override string Tag
        {
            get
            {
                if (_pivotTable != null)
                {
                    return _pivotTable.Tag;
                }

                return null;
            }
            set { if (_pivotTable != null) { _pivotTable.Tag = value; } }
        }

        /// <summary>
        /// Gets or sets the cache index.
        /// </summary>
        public override int CacheIndex
        {
            get 
            {
                if (_pivotTable != null)
                {
                    return _pivotTable.CacheIndex;
                }

                // -1 is returned as a marker that no table is wrapped; the setter likewise does
                // nothing in that case.
                return -1;
            }
            set
            {
                if (_pivotTable != null)
                {
                    _pivotTable.CacheIndex = value;
                }
            }
        }

        /// <summary>
        /// Gets the pivot cube fields.
        /// </summary>
        public override Ixvatro.ReportInterface.CubeFields CubeFields
        {
            get
            {
                if (_pivotTable == null)
                {
                    return null;
                }

                // Each read builds a new wrapper around Excel's collection.
                return new Ixvatro.Excel.ExcelReportInterface.CubeFields(_pivotTable.CubeFields);
            }
        }

        /// <summary>
        /// Gets the calculated members.
        /// </summary>
        public override Ixvatro.ReportInterface.CalculatedMembers CalculatedMembers
        {
            get
            {
                if (_pivotTable == null)
                {
                    return null;
                }

                return new Ixvatro.Excel.ExcelReportInterface.CalculatedMembers(_pivotTable.CalculatedMembers);
            }
        }

        /// <summary>
        /// Retrieves the pivot table data body range.
        /// </summary>
        public override Ixvatro.ReportInterface.Range DataBodyRange
        {
            get
            {
                if (_pivotTable == null)
                {
                    return null;
                }

                return new Ixvatro.Excel.ExcelReportInterface.Range(_pivotTable.DataBodyRange);
            }
        }

        /// <summary>
        /// The mdx query to underline pivot table
        /// </summary>
        public override string Mdx
        {
            get
            {
                if (_pivotTable == null)
                {
                    return null;
                }

                // Read straight from Excel; any error Excel raises for this table is not caught
                // here.
                return _pivotTable.MDX;
            }
        }

        /// <summary>
        /// Name of the pivot table
        /// </summary>
        public override string Name
        {
            get
            {
                if (_pivotTable == null)
                {
                    return null;
                }

                return _pivotTable.Name;
            }
        }

        /// <summary>
        /// GetCache of the pivot table
        /// </summary>
        public override Ixvatro.ReportInterface.PivotCache PivotCache()
        {
            if (_pivotTable == null)
            {
                return null;
            }

            // PivotCache is a method on the interop object, and a new wrapper is returned on each
            // call.
            return new Ixvatro.Excel.ExcelReportInterface.PivotCache(_pivotTable.PivotCache());
        }

        /// <summary>
        /// Refreshes the pivot table.
        /// </summary>
        public override bool RefreshTable()
        {
            if (_pivotTable == null)
            {
                return false;
            }

            try
            {
                // Excel's own result is passed through. False is returned both when no table is
                // wrapped and when the refresh throws, so false alone does not say which happened.
                return _pivotTable.RefreshTable();
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Updates the pivot table.
        /// </summary>
        public override void Update()
        {
            if (_pivotTable != null)
            {
                // Without a table, the call is silently skipped.
                _pivotTable.Update();
            }
        }

        /// <summary>
        /// Gets or sets the ViewCalculatedMembers
        /// </summary>
        public override bool ViewCalculatedMembers
        {
            get
            {
                if (_pivotTable == null)
                {
                    // With no table, both calculated-member flags read as true, unlike
                    // ManualUpdate, which reads as false.
                    return true;
                }

                return _pivotTable.ViewCalculatedMembers;
            }
            set
            {
                if (_pivotTable != null)
                {
                    _pivotTable.ViewCalculatedMembers = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the CalculatedMembersInFilters
        /// </summary>
        public override bool CalculatedMembersInFilters
        {
            get
            {
                if (_pivotTable == null)
                {
                    return true;
                }

                return _pivotTable.CalculatedMembersInFilters;
            }
            set
            {
                if (_pivotTable != null)
                {
                    _pivotTable.CalculatedMembersInFilters = value;
                }
            }
        }

        /// <summary>
        /// Gets the row axis
        /// </summary>
        public override Ixvatro.ReportInterface.PivotAxis PivotRowAxis
        {
            get
            {
                if (_pivotTable == null)
                {
                    return null;
                }

                try
                {
                    // Any Excel exception while reading the axis gives null, the same result as
                    // when no table is wrapped.
                    return new Ixvatro.Excel.ExcelReportInterface.PivotAxis(_pivotTable.PivotRowAxis);
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the column axis
        /// </summary>
        public override Ixvatro.ReportInterface.PivotAxis PivotColumnAxis
        {
            get
            {
                if (_pivotTable == null)
                {
                    return null;
                }

                try
                {
                    return new Ixvatro.Excel.ExcelReportInterface.PivotAxis(_pivotTable.PivotColumnAxis);
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        /// <summary>
        /// Get a list of default data fields.
        /// </summary>
        public override Ixvatro.ReportInterface.PivotFields GetDataFields
        {
            get
            {
                if (_pivotTable == null)
                {
                    return null;
                }

                try
                {
                    // DataFields comes back untyped and is cast with as. If the result is not a
                    // PivotFields collection, the wrapper receives null rather than the call
                    // failing.
                    return new PivotFields(_pivotTable.DataFields as Microsoft.Office.Interop.Excel.PivotFields);
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        /// <summary>
        /// Get a data field by index
        /// </summary>
        public override Ixvatro.ReportInterface.PivotField GetDataField(string index)
        {
            if (_pivotTable == null)
            {
                return null;
            }

            try
            {
                // The string is passed unchanged to Excel's collection indexer; a missing entry
                // throws inside Excel and is turned into null here.
                return new PivotField(_pivotTable.DataFields[index] as Microsoft.Office.Interop.Excel.PivotField);
            }
            catch (Exception)
            {
            }

            return null;
        }
        
        /// <summary>
        /// Selects the PivotFields in the PivotTable PivotRowAxis object.
        /// </summary>
        public override Ixvatro.ReportInterface.PivotFields GetRowFields
        {
            get
            {
                if (_pivotTable == null)
                {
                    return null;
                }

                try
                {
                    // Row fields follow the same untyped-cast-and-wrap path as the data fields.
                    return new PivotFields(_pivotTable.RowFields as Microsoft.Office.Interop.Excel.PivotFields);
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        /// <summary>
        /// Selects the PivotFields object at the position specified from PivotTable RowFields collection.
        /// </summary>
        public override Ixvatro.ReportInterface.PivotField GetRowField(string index)
        {
            if (_pivotTable == null)
            {
                return null;
            }

            try
            {
                return new PivotField(_pivotTable.RowFields[index] as Microsoft.Office.Interop.Excel.PivotField);
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Selects the PivotFields in the PivotTable PivotColumnAxis object.
        /// </summary>
        public override Ixvatro.ReportInterface.PivotFields GetColumnFields
        {
            get
            {
                if (_pivotTable == null)
                {
                    return null;
                }

                try
                {
                    return new PivotFields(_pivotTable.ColumnFields as Microsoft.Office.Interop.Excel.PivotFields);
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        /// <summary>
        /// Selects the PivotField object at the position specified from PivotTable ColumnFields collection.
        /// </summary>
        public override Ixvatro.ReportInterface.PivotField GetColumnField(string index)
        {
            if (_pivotTable == null)
            {
                return null;
            }

            try
            {
                return new PivotField(_pivotTable.ColumnFields[index] as Microsoft.Office.Interop.Excel.PivotField);
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Return a collection of page field items for the pivot field.
        /// </summary>
        public override Ixvatro.ReportInterface.PivotFields GetPageFields
        {
            get
            {
                if (_pivotTable == null)
                {
                    return null;
                }
                
                try
                {
                    return new PivotFields(_pivotTable.PageFields as Microsoft.Office.Interop.Excel.PivotFields);
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        /// <summary>
        /// Return a page field by index.
        /// </summary>
        public override Ixvatro.ReportInterface.PivotField GetPageField(string index)
        {
            if (_pivotTable == null)
            {
                return null;
            }

            try
            {
                // Page fields are looked up like row and data fields, and any error gives null.
                return new Ixvatro.Excel.ExcelReportInterface.PivotField(_pivotTable.PageFields[index] as Microsoft.Office.Interop.Excel.PivotField);
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// gets the version of the pivot table.
        /// </summary>
        public override Ixvatro.ReportInterface.PivotTableVersionList Version
        {
            get
            {
                if (_pivotTable == null)
                {
                    // With no table, the version reads as 2007 rather than failing; otherwise
                    // Excel's enum is translated through EnumMapper.
                    return  Ixvatro.ReportInterface.PivotTableVersionList.PivotTableVersion12;
                }

                return EnumMapper.XlVersionListToVersionList(_pivotTable.Version);
            }
        }

        /// <summary>
        /// block automatic updates of pivot table
        /// </summary>
        public override bool ManualUpdate
        {
            get
            {
                if (_pivotTable == null)
                {
                    return false;
                }

                // While true, Excel defers recalculating the table between layout changes. The
                // setter is ignored when no table is wrapped.
                return _pivotTable.ManualUpdate;
            }
            set
            {
                if (_pivotTable != null)
                {
                    _pivotTable.ManualUpdate = value;
                }
            }
        }

        /// <summary>
        /// Returns a PivotFields collection that refers to all the PivotField objects
        /// in a PivotTablePivotTable object.
        /// </summary>
        public override Ixvatro.ReportInterface.PivotFields PivotFields
        {
            get
            {
                if (_pivotTable == null)
                {
                    return null;
                }

                // Calling PivotFields() with no argument returns the whole collection, which is
                // cast with as and wrapped. Unlike the row, page and data field getters, this one
                // has no try, so Excel errors reach the caller.
                return new PivotFields(_pivotTable.PivotFields() as Microsoft.Office.Interop.Excel.PivotFields);
            }
        }

        /// <summary>
        /// return a range, which does not contain PivotPageFields.
        /// </summary>
        public override Ixvatro.ReportInterface.Range TableRangeWithoutPageFields
        {
            get
            {
                if (_pivotTable == null)
                {
                    return null;
                }

                // TableRange1 is Excel's table range excluding the page field area.
                return new Ixvatro.Excel.ExcelReportInterface.Range(_pivotTable.TableRange1);
            }
        }

        /// <summary>
        /// return the cell range, which contains PivotPageFields als well
        /// </summary>
        public override Ixvatro.ReportInterface.Range TableRangeWithPageFields
        {
            get 
            {
                if (_pivotTable == null)
                {
                    return null;
                }

                // TableRange2 covers the whole table including page fields, so it is at least as
                // large as TableRangeWithoutPageFields.
                return new Ixvatro.Excel.ExcelReportInterface.Range(_pivotTable.TableRange2);
            }
        }

        /// <summary>
        /// Selects the PivotField object named by with a string with the index number. 
        /// </summary>
        public override Ixvatro.ReportInterface.PivotField PivotField(string index)
        {
            if (_pivotTable == null)
            {
                return null;
            }

            // There is no try here, so an unknown name makes Excel throw and the exception reaches
            // the caller, unlike GetRowField or GetPageField.
            return new PivotField(_pivotTable.PivotFields(index) as Microsoft.Office.Interop.Excel.PivotField);
        }

        /// <summary>
        /// Selects the PivotField object with the specified index number. 
        /// </summary>
        public override Ixvatro.ReportInterface.PivotField PivotField(int index)
        {
            if (_pivotTable == null)
            {
                return null;
            }

            // Same lookup by position. Excel's collection indexes start at 1, so 0 makes Excel
            // throw.
            return new PivotField(_pivotTable.PivotFields(index) as Microsoft.Office.Interop.Excel.PivotField);
        }

        /// <summary>
        /// Adds a cube field to the data area under the given caption and wraps the new field.
        /// Throws ArgumentException when no table is wrapped or when cubeField is not this layer's
        /// CubeField, because only that type exposes the underlying Excel cube field.
        /// </summary>
        public override Ixvatro.ReportInterface.PivotField AddDataField(Ixvatro.ReportInterface.CubeField cubeField, string caption)
        {
            if (_pivotTable == null)
            {
                throw new ArgumentException("PivotTable");
            }

            CubeField excelField = cubeField as CubeField;
            if (excelField == null)
            {
                throw new ArgumentException("PivotTable with ExcelCubeField in AddDataField");
            }
            // Type.Missing leaves Excel's optional summary-function argument unset.
            return new PivotField(_pivotTable.AddDataField(excelField.ExcelCubeField, caption, Type.Missing));
        }
    }
}
