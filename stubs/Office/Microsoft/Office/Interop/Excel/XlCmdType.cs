/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the XlCmdType enumeration, with
 * only the members that the add-in uses; values as in the Office type library.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The XlCmdType values that the add-in maps.
    /// </summary>
    public enum XlCmdType
    {
        xlCmdCube = 1,
        xlCmdSql = 2,
        xlCmdTable = 3,
        xlCmdDefault = 4
    }
}
