/*
 * Stand-in for Excel interop: a table (list object) of an in-memory worksheet, holding its source
 * and destination. Refresh counts the refreshes, since the in-memory Excel reads no data source.
 */
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// A table on a sheet.
    /// </summary>
    public class ExcelListObject : ListObject
    {
        public ExcelListObject(XlListObjectSourceType sourceType, object source, ExcelRange destination)
        {
            SourceType = sourceType;
            Source = source;
            Destination = destination;
        }

        public XlListObjectSourceType SourceType { get; private set; }

        public object Source { get; private set; }

        public ExcelRange Destination { get; private set; }

        public int RefreshCount { get; private set; }

        public void Refresh()
        {
            RefreshCount++;
        }
    }
}
