/*
 * Context menu kinds: pivot table, chart, all, or none.
 */
namespace Ixvatro.Vivid
{
    using System.Diagnostics.CodeAnalysis;

    public enum ContextMenuType
    {
        PivotTable,
        All,
        None,
        Chart
    }
}
