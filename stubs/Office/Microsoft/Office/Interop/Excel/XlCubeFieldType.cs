/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the XlCubeFieldType enumeration,
 * with only the members that the add-in uses; values as in the Office type library.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The XlCubeFieldType values that the add-in maps.
    /// </summary>
    public enum XlCubeFieldType
    {
        xlHierarchy = 1,
        xlMeasure = 2,
        xlSet = 3
    }
}
