/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the PivotItem interface, with only
 * the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for an item of a pivot field.
    /// </summary>
    public interface PivotItem
    {
        string Name { get; }
        int Position { get; }
        PivotField Parent { get; }
        string Value { get; set; }
        bool DrilledDown { get; set; }
        string Caption { get; set; }
        bool Visible { get; set; }
    }
}
