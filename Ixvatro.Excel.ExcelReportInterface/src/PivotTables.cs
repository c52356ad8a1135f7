/*
 * Wraps the spreadsheet's PivotTables collection so report code can add pivot tables from a pivot
 * cache and a destination range, look them up by position and iterate them. Every table it returns
 * is wrapped in this layer's PivotTable type. The Office collection is stored once, either by the
 * constructor that takes it or by Initialize on a default-constructed instance, and every member
 * works through that field. Arguments must be this layer's own PivotCache and Range wrappers,
 * because Add unwraps them to their Office objects. Anything else, or a missing collection, makes
 * Add return null instead of throwing.
 */
using System;
using System.Collections;

namespace Ixvatro.Excel.ExcelReportInterface
{
    /// <summary>
    /// Represents a collection of 2007 Excel PivotTable objects.
    /// </summary>
    public class PivotTables : Ixvatro.ReportInterface.PivotTables
    {
        /// <summary>
        /// Null until the constructor or Initialize sets it, and also null if Initialize received
        /// something that is not an Office PivotTables.
        /// </summary>
        private Microsoft.Office.Interop.Excel.PivotTables _pivotTables;

        /// <summary>
        /// Initializes a new instance of the PivotTables wrapper class.
        /// </summary>
        public PivotTables()
        {
        }

        /// <summary> 
        /// Initializes a new instance of the PivotTables wrapper class with the specified
        /// excel pivot tables.
        /// </summary>
        /// <param name="pivotTables">An Excel.PivotTables object used to create a new instance.</param>
        /// <returns>A new pivot tables.</returns>
        public PivotTables(Microsoft.Office.Interop.Excel.PivotTables pivotTables)
        {
            // Routes through Initialize so both construction paths store the collection the same
            // way.
            Initialize(pivotTables);
        }

        /// <summary>
        /// Initializes the PivotTables wrapper with the specified
        /// excel pivot tables.
        /// </summary>
        /// <param name="pivotTables">An Excel.PivotTables object used to initialize the wrapper.</param>
        /// <returns>A pivot tables.</returns>
        public sealed override Ixvatro.ReportInterface.PivotTables Initialize(object pivotTables)
        {
            // The as cast turns an argument of any other type into null instead of an exception.
            _pivotTables = pivotTables as Microsoft.Office.Interop.Excel.PivotTables;
            return this;
        }

        /// <summary>
        /// Creates a new PivotTable object from the specified pivot cache.
        /// </summary>
        /// <param name="pivotCache">The PivotCache object used to create the new PivotTable.</param>
        /// <param name="tableDestination">The upper-left corner of the PivotTable report's destination range on the worksheet. This cell must be at least three cells away from the edges of the destination worksheet.</param>
        /// <param name="tableName">The name of the PivotTable report, whose default value is PivotTable<i>n</i>. If the name specified already exists, an error occurs.</param>
        /// <param name="readData"> true to retrieve all external data to the PivotCache object.</param>
        /// <param name="defaultVersion"> xlPivotTableVersionList value specifying the value of the DefaultVersion property of the new PivotTable object.</param>
        /// <returns>The newly added PivotTable object.</returns>
        public override Ixvatro.ReportInterface.PivotTable Add(Ixvatro.ReportInterface.PivotCache pivotCache, Ixvatro.ReportInterface.Range tableDestination, string tableName, bool? readData, object defaultVersion)
        {
            // Each of the three checks returns null rather than throwing, so a caller must test
            // the result; no Office call is made unless all three pass.
            if (_pivotTables == null)
            {
                return null;
            }

            // Only this layer's PivotCache exposes the Office cache needed below. A PivotCache
            // from another implementation of the reporting interface fails the cast and yields
            // null.
            PivotCache excelPivotCache = pivotCache as PivotCache;
            if (excelPivotCache == null)
            {
                return null;
            }

            Range range = tableDestination as Range;
            if (range == null)
            {
                return null;
            }

            // readData is a nullable bool passed through unchanged. When defaultVersion is given
            // it is unboxed to PivotTableVersionList before mapping, so a value that cannot be
            // unboxed to that enum throws InvalidCastException. When it is null, Type.Missing lets
            // the Office call apply its own default.
            return new PivotTable(_pivotTables.Add(excelPivotCache.ExcelPivotCache,
                                                   range.ExcelRange,
                                                   tableName,
                                                   readData,
                                                   defaultVersion != null ? EnumMapper.VersionListToXlVersionList((Ixvatro.ReportInterface.PivotTableVersionList) defaultVersion) : Type.Missing));
        }

        /// <summary>
        /// Creates a new PivotTable object from the specified pivot cache.
        /// </summary>
        /// <param name="pivotCache">The PivotCache object used to create the new PivotTable.</param>
        /// <param name="tableDestination">The upper-left corner of the PivotTable report's destination range on the worksheet. This cell must be at least three cells away from the edges of the destination worksheet.</param>
        /// <returns>The newly added PivotTable object.</returns>
        public override Ixvatro.ReportInterface.PivotTable Add(Ixvatro.ReportInterface.PivotCache pivotCache, Ixvatro.ReportInterface.Range tableDestination)
        {
            if (_pivotTables == null)
            {
                return null;
            }

            PivotCache excelPivotCache = pivotCache as PivotCache;
            if (excelPivotCache == null)
            {
                return null;
            }

            Range range = tableDestination as Range;
            if (range == null)
            {
                return null;
            }

            // This shorter overload passes Type.Missing for name, readData and version, so Office
            // chooses the default table name and reading behaviour.
            return new PivotTable(_pivotTables.Add(excelPivotCache.ExcelPivotCache,
                                                   range.ExcelRange,
                                                   Type.Missing,
                                                   Type.Missing,
                                                   Type.Missing));
        }

        /// <summary>
        /// Returns the specified PivotTable object.
        /// </summary>
        /// <param name="index">The index wherein the PivotTable is located.</param>
        /// <returns>The specified PivotTable object.</returns>
        public override Ixvatro.ReportInterface.PivotTable this[int index]
        {
            get
            {
                // Each access wraps the item in a new PivotTable, so two reads of the same index
                // give distinct wrapper objects over one Office table. The index goes straight to
                // Item, so its base and valid range are those of the Office collection.
                return _pivotTables == null ? null : new PivotTable(_pivotTables.Item(index));
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>A System.Collections.IEnumerator object that can be used to iterate through the collection.</returns>
        public override IEnumerator GetEnumerator()
        {
            // An unset collection enumerates as empty rather than throwing.
            if (_pivotTables == null)
                yield break;

            // Wrapping happens lazily as the caller advances, creating one new PivotTable per
            // Office table.
            foreach (Microsoft.Office.Interop.Excel.PivotTable pivotTable in _pivotTables)
            {
                yield return new PivotTable(pivotTable);
            }
        }
    }
}
