/*
 * Enumerates a workbook's data connections for report code, wrapping each one in this layer's
 * WorkbookConnection. The Office collection can be supplied only through the constructor.
 */
using System;
using System.Collections;

namespace Ixvatro.Excel.ExcelReportInterface
{
    /// <summary>
    /// Represents a 2007 Excel connection.
    /// </summary>
    public class Connections : Ixvatro.ReportInterface.Connections
    {
        private readonly Microsoft.Office.Interop.Excel.Connections _connections;

        /// <summary>
        /// Initializes a new instance of the Connections wrapper class with the specified
        /// excel connections.
        /// </summary>
        /// <param name="connections">An Excel.Connections object used to create a connections</param>
        /// <returns>A connections.</returns>
        public Connections(Microsoft.Office.Interop.Excel.Connections connections)
        {
            _connections = connections;
        }

        /// <summary>
        /// Initializes a new instance of the Connections wrapper class with the specified 
        /// excel range.
        /// </summary>
        /// <param name="connections">An Excel.Connections object used to initialize the wrapper.</param>
        /// <returns>A connection.</returns>
        public override Ixvatro.ReportInterface.Connections Initialize(object connections)
        {
            // Always throws, so a caller going through the base type's Initialize cannot bind a
            // collection this way and must use the constructor instead.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>A System.Collections.IEnumerator object that can be used to iterate through the collection.</returns>
        public override IEnumerator GetEnumerator()
        {
            if (_connections == null)
            {
                // A wrapper built over null enumerates as empty instead of throwing.
                yield break;
            }
            foreach (Microsoft.Office.Interop.Excel.WorkbookConnection connection in _connections)
            {
                // The foreach casts each item to WorkbookConnection, and items are wrapped one at
                // a time as the caller advances.
                yield return new WorkbookConnection(connection);
            }
        }
    }
}
