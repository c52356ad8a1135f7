/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the XlSaveAsAccessMode enumeration,
 * with only the members that the add-in uses; values as in the Office type library.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The XlSaveAsAccessMode values that the add-in maps.
    /// </summary>
    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1,
        xlShared = 2,
        xlExclusive = 3
    }
}
