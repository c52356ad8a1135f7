/*
 * Enumerable wrapper over a workbook's data connections, bound to an untyped host object through
 * Initialize.
 */
using System.Collections;

namespace Ixvatro.ReportInterface
{
    public abstract class Connections : IEnumerable
    {
        public abstract Connections Initialize(object connections);
        public abstract IEnumerator GetEnumerator();
    }
}
