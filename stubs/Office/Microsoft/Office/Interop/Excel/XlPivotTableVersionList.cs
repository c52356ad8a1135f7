/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the XlPivotTableVersionList
 * enumeration, with only the members that the add-in uses; values as in the Office type library.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The XlPivotTableVersionList values that the add-in maps.
    /// </summary>
    public enum XlPivotTableVersionList
    {
        xlPivotTableVersion2000 = 0,
        xlPivotTableVersion10 = 1,
        xlPivotTableVersion11 = 2,
        xlPivotTableVersion12 = 3,
        xlPivotTableVersionCurrent = -1
    }
}
