/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the XlSheetType enumeration, with
 * only the members that the add-in uses; values as in the Office type library.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The XlSheetType values that the add-in maps.
    /// </summary>
    public enum XlSheetType
    {
        xlWorksheet = -4167,
        xlChart = -4109,
        xlExcel4MacroSheet = 3,
        xlExcel4IntlMacroSheet = 4,
        xlDialogSheet = -4116
    }
}
