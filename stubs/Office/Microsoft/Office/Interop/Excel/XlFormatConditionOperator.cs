/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the XlFormatConditionOperator
 * enumeration, with only the members that the add-in uses; values as in the Office type library.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The XlFormatConditionOperator values that the add-in maps.
    /// </summary>
    public enum XlFormatConditionOperator
    {
        xlBetween = 1,
        xlNotBetween = 2,
        xlEqual = 3,
        xlNotEqual = 4,
        xlGreater = 5,
        xlLess = 6,
        xlGreaterEqual = 7,
        xlLessEqual = 8
    }
}
