/*
 * Stand-in for Excel interop: the embedded charts of an in-memory worksheet. The in-memory Excel
 * draws no charts, so the collection stays empty and every index is out of range.
 */
using System.Collections;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// The (empty) embedded charts of a sheet.
    /// </summary>
    public class ExcelChartObjects : ChartObjects
    {
        public object Item(object Index)
        {
            throw Arguments.BadIndex(Index);
        }

        public IEnumerator GetEnumerator()
        {
            return new object[0].GetEnumerator();
        }
    }
}
