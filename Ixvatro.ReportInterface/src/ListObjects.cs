/*
 * Adds list objects to a sheet from a source of the given ListObjectSourceType; linkSource is
 * nullable so it can be omitted.
 */
namespace Ixvatro.ReportInterface
{
    public abstract class ListObjects
    {
        public abstract ListObjects Initialize(object listObjects);
        public abstract ListObject Add(ListObjectSourceType sourceType, object source, bool? linkSource, YesNoGuess hasHeaders, Range destination);
    }
}
