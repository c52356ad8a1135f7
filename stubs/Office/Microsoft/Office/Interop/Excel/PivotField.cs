/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the PivotField interface, with only
 * the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for a field of a pivot table.
    /// </summary>
    public interface PivotField
    {
        string Name { get; set; }
        string CurrentPageName { get; set; }
        string NumberFormat { get; set; }
        string Value { get; set; }
        string SourceName { get; }
        bool EnableItemSelection { get; set; }
        bool EnableMultiplePageItems { get; set; }
        bool DrilledDown { get; set; }
        bool ShowAllItems { get; set; }
        object VisibleItemsList { get; set; }
        object BaseItem { get; set; }
        object BaseField { get; set; }
        XlPivotFieldOrientation Orientation { get; set; }
        XlPivotFieldCalculation Calculation { get; set; }
        CubeField CubeField { get; }
        Range DataRange { get; }
        object PivotItems([Optional] object Index);
        object Position { get; set; }
    }
}
