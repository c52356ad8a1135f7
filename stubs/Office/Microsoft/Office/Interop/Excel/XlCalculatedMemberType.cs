/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the XlCalculatedMemberType
 * enumeration, with only the members that the add-in uses; values as in the Office type library.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The XlCalculatedMemberType values that the add-in maps.
    /// </summary>
    public enum XlCalculatedMemberType
    {
        xlCalculatedMember = 0,
        xlCalculatedSet = 1
    }
}
