using System;

namespace Ixvatro.ReportInterface
{
    /// <summary>
    /// 
    /// </summary>
    public abstract class PivotCaches
    {
        /// <summary> 
        /// Creates a new PivotCache from an external data source, a Microsoft Excel range address, or a recordset. 
        /// <br/>
        /// <br/>Returns a PivotCache object or a collection of PivotCache objects.
        /// <br/>
        /// <br/>Optional sourceData argument. The data source. 
        /// <br/>All sourceTypes except xlDatabase or xlConsolidation require this argument.
        /// <br/>If SourceType is xlDatabase or xlConsolidation, you can omit this argument to specify the active worksheet table or list. 
        /// <br/>If the active worksheet table or list is embedded with other data (as is the case if it isn't in its own worksheet), then you must select any cell in the table before creating the PivotTable report. 
        /// <br/>sourceData can be one of the following:
        /// 
        /// <br/>For xlDatabase, a Range object or a Microsoft Excel range address that specifies the data source. 
        /// <br/>For xlExternal, a string array, where element 0 specifies the name of the source executable (a string), 
        /// element 1 specifies the port for the server (an integer for TCP/IP, ignored by other providers) or the connection number of 
        /// a previously-opened connection (an integer between 1 and 9)—the Microsoft Excel 2002 version of the object model always returns 1 
        /// to COM clients, element 2 specifies the IP address of the server (a string for TCP/IP, ignored by other providers), element 3 
        /// specifies the binary string that is sent to the server to open the database or data cube (a string), element 4 is Reserved (must 
        /// be the empty string), and element 5 specifies the database or cube from which Microsoft Excel is requesting data (a string).
        /// <br/>For xlConsolidation, an array with elements that form ranges and page field identifiers. Range elements in the array 
        /// refer to the locations of each consolidated worksheet. Each element needs to include the full path of the ranges. For example, 
        /// you can pass RangeArray = Array("'C:\Finance\Projections.xls'!Annual", "'C:\Finance\Care.xls'!Annual", "IL"). Element values of 
        /// "IL" or "ILT" instruct the compiler to make the following ranges between IL or ILT and the next "TEMPLATE" identifier page fields. 
        /// For example, you can pass GroupArray = Array("IL", 2, 3, "TEMPLATE", 1, "IL", "US",..."TEMPLATE") to create two page fields 
        /// and two groups off of the two page fields. The second group is formed on page field 1 ("IL") and contains three ranges (2, 3, and "US"). 
        /// <br/>For xlPivotTable, the original name of the PivotTable report—a string (for example, "SalesPivot1" or "DataSheet!SalesPivot1").
        /// </summary> 
        /// <param name="pivotTableSourceType">The type of data source for a PivotTable report.</param>
        /// <param name="sourceData">The data to be used for the source of the pivot cache. Excel will use "isList" to determine whether the data is an ADO recordset or a list of data to uses as a pivot cache data source.</param>
        /// <param name="version">The version of the PivotTable report. Can be any XlPivotTableVersionList constant except xlPivotTableVersion14. </param>
        /// <returns>An object reference to a cache that was added. If SourceType is xlExternal you can call Create multiple times, passing multiple recordsets, with the second and subsequent calls returning references to collections of multiple PivotCaches that were added together in a multidimensional set. Otherwise, returns an object reference to the cache added by calling Create.</returns>
        public abstract PivotCache Create(PivotTableSourceType pivotTableSourceType, object sourceData, PivotTableVersionList version);
    }
}
