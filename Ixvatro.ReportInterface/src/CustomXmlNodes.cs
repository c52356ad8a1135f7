/*
 * Counted collection of custom XML nodes, read through an Item method rather than an indexer.
 */
namespace Ixvatro.ReportInterface
{
    public abstract class CustomXmlNodes
    {
        public abstract int Count
        {
            get;
        }

        public abstract CustomXmlNode Item(int index);
    }
}
