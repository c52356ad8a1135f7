/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the XlYesNoGuess enumeration, with
 * only the members that the add-in uses; values as in the Office type library.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The XlYesNoGuess values that the add-in maps.
    /// </summary>
    public enum XlYesNoGuess
    {
        xlGuess = 0,
        xlYes = 1,
        xlNo = 2
    }
}
