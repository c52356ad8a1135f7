/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the XlSlicerSort enumeration, with
 * only the members that the add-in uses; values as in the Office type library.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The XlSlicerSort values that the add-in maps.
    /// </summary>
    public enum XlSlicerSort
    {
        xlSlicerSortDataSourceOrder = 1,
        xlSlicerSortAscending = 2,
        xlSlicerSortDescending = 3
    }
}
