/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the XlReferenceStyle enumeration,
 * with only the members that the add-in uses; values as in the Office type library.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The XlReferenceStyle values that the add-in maps.
    /// </summary>
    public enum XlReferenceStyle
    {
        xlA1 = 1,
        xlR1C1 = -4150
    }
}
