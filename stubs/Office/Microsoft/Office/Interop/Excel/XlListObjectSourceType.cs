/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the XlListObjectSourceType
 * enumeration, with only the members that the add-in uses; values as in the Office type library.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The XlListObjectSourceType values that the add-in maps.
    /// </summary>
    public enum XlListObjectSourceType
    {
        xlSrcExternal = 0,
        xlSrcRange = 1,
        xlSrcXml = 2,
        xlSrcQuery = 3
    }
}
