/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the Slicer interface, with only the
 * members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for a slicer.
    /// </summary>
    public interface Slicer
    {
        void Delete();
        string Caption { get; set; }
        string Name { get; set; }
        bool DisplayHeader { get; set; }
        int NumberOfColumns { get; set; }
        double ColumnWidth { get; set; }
        double Height { get; set; }
        double Left { get; set; }
        double RowHeight { get; set; }
        double Top { get; set; }
        double Width { get; set; }
        Worksheet Parent { get; }
        SlicerCache SlicerCache { get; }
        SlicerCacheLevel SlicerCacheLevel { get; }
    }
}
