/*
 * Abstract collection of pivot tables. It wraps the untyped host collection given to Initialize
 * and offers indexed access, enumeration, and creation of a table from a pivot cache at a
 * destination range.
 */
using System.Collections;

namespace Ixvatro.ReportInterface
{
    public abstract class PivotTables : IEnumerable
    {
        public abstract PivotTable Add(PivotCache pivotCache, Range tableDestination, string tableName, bool? readData, object defaultVersion);
        public abstract PivotTable Add(PivotCache pivotCache, Range tableDestination);
        public abstract PivotTables Initialize(object pivotTables);

        public abstract PivotTable this[int index]
        {
            get;
        }

        public abstract IEnumerator GetEnumerator();
    }
}
