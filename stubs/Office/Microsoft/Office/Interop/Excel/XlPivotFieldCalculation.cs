/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the XlPivotFieldCalculation
 * enumeration, with only the members that the add-in uses; values as in the Office type library.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The XlPivotFieldCalculation values that the add-in maps.
    /// </summary>
    public enum XlPivotFieldCalculation
    {
        xlNoAdditionalCalculation = -4143,
        xlDifferenceFrom = 2,
        xlPercentOf = 3,
        xlPercentDifferenceFrom = 4,
        xlRunningTotal = 5,
        xlPercentOfRow = 6,
        xlPercentOfColumn = 7,
        xlPercentOfTotal = 8,
        xlIndex = 9,
        xlPercentOfParentRow = 10,
        xlPercentOfParentColumn = 11,
        xlPercentOfParent = 12,
        xlPercentRunningTotal = 13,
        xlRankAscending = 14,
        xlRankDecending = 15
    }
}
