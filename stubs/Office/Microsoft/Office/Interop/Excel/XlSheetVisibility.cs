/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the XlSheetVisibility enumeration,
 * with only the members that the add-in uses; values as in the Office type library.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The XlSheetVisibility values that the add-in maps.
    /// </summary>
    public enum XlSheetVisibility
    {
        xlSheetVisible = -1,
        xlSheetHidden = 0,
        xlSheetVeryHidden = 2
    }
}
