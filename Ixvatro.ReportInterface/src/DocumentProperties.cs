/*
 * Read-only lookup of document properties, keyed by property name.
 */
namespace Ixvatro.ReportInterface
{
    public abstract class DocumentProperties
    {
        public abstract DocumentProperty this[string index]
        {
            get;
        }
    }
}
