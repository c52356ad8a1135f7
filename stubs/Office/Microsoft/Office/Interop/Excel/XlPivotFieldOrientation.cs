/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the XlPivotFieldOrientation
 * enumeration, with only the members that the add-in uses; values as in the Office type library.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The XlPivotFieldOrientation values that the add-in maps.
    /// </summary>
    public enum XlPivotFieldOrientation
    {
        xlHidden = 0,
        xlRowField = 1,
        xlColumnField = 2,
        xlPageField = 3,
        xlDataField = 4
    }
}
