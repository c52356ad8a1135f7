/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the Range interface, with only the
 * members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for a range of cells.
    /// </summary>
    public interface Range
    {
        PivotCell PivotCell { get; }
        PivotTable PivotTable { get; }
        Worksheet Worksheet { get; }
        FormatConditions FormatConditions { get; }
        Range Cells { get; }
        object Left { get; }
        object Top { get; }
        int Row { get; }
        int Column { get; }
        object Value2 { get; set; }
        object Formula { get; set; }
        object get_Item(object RowIndex, [Optional] object ColumnIndex);
        Range get_Offset([Optional] object RowOffset, [Optional] object ColumnOffset);
        string get_Address([Optional] object RowAbsolute, [Optional] object ColumnAbsolute, XlReferenceStyle ReferenceStyle, [Optional] object External, [Optional] object RelativeTo);
        object Select();
        object ClearContents();
    }
}
