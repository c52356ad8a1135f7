/*
 * The target an update goes to: the pivot table or the cube cache list.
 */
namespace Ixvatro.Vivid.PresentationEngine
{
    public enum PivotTableUpdatee
    {
        PivotTable,
        CubeCacheList
    }
}
