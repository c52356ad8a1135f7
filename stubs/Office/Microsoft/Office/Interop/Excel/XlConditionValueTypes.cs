/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the XlConditionValueTypes
 * enumeration, with only the members that the add-in uses; values as in the Office type library.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The XlConditionValueTypes values that the add-in maps.
    /// </summary>
    public enum XlConditionValueTypes
    {
        xlConditionValueNone = -1,
        xlConditionValueNumber = 0,
        xlConditionValueLowestValue = 1,
        xlConditionValueHighestValue = 2,
        xlConditionValuePercent = 3,
        xlConditionValueFormula = 4,
        xlConditionValuePercentile = 5
    }
}
