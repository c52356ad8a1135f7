/*
 * A single document property whose value is untyped and settable.
 */
namespace Ixvatro.ReportInterface
{
    public abstract class DocumentProperty
    {
        public abstract object Value { get; set; }
    }
}
