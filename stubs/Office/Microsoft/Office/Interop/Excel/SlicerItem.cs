/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the SlicerItem interface, with only
 * the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for an item of a slicer.
    /// </summary>
    public interface SlicerItem
    {
        string Caption { get; }
        string Name { get; }
        string SourceName { get; }
        string SourceNameStandard { get; }
        string Value { get; }
        bool HasData { get; }
        bool Selected { get; set; }
        SlicerCache Parent { get; }
    }
}
