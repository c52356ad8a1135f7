/*
 * Areas of a pivot table layout: measures, filters, rows and columns.
 */
namespace Ixvatro.Vivid.PresentationEngine
{
    public enum PivotTableLayoutZone
    {
        Measure,
        Filter,
        Row,
        Column
    }
}
