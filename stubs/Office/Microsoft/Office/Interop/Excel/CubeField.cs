/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the CubeField interface, with only
 * the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for a hierarchy, measure or set of an OLAP pivot table.
    /// </summary>
    public interface CubeField
    {
        XlCubeFieldType CubeFieldType { get; }
        XlCubeFieldSubType CubeFieldSubType { get; }
        bool EnableMultiplePageItems { get; set; }
        XlPivotFieldOrientation Orientation { get; set; }
        string Name { get; }
        string Value { get; }
        int Position { get; set; }
        string Caption { get; set; }
        string CurrentPageName { get; set; }
        PivotFields PivotFields { get; }
        void CreatePivotFields();
    }
}
