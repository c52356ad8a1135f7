/*
 * Pivot table regions: measure, row, column and filter.
 */
namespace Ixvatro.Vivid.PresentationEngine
{
    public enum RegionType
    {
        Measure,
        Row,
        Column,
        Filter
    }
}
