/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the XlSlicerCrossFilterType
 * enumeration, with only the members that the add-in uses; values as in the Office type library.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The XlSlicerCrossFilterType values that the add-in maps.
    /// </summary>
    public enum XlSlicerCrossFilterType
    {
        xlSlicerNoCrossFilter = 1,
        xlSlicerCrossFilterShowItemsWithDataAtTop = 2,
        xlSlicerCrossFilterShowItemsWithNoData = 3
    }
}
