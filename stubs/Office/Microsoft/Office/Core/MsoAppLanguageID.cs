/*
 * Stand-in for Office interop (Microsoft.Office.Core): the MsoAppLanguageID enumeration, with only
 * the members that the add-in uses; values as in the Office type library.
 */
namespace Microsoft.Office.Core
{
    /// <summary>
    /// The MsoAppLanguageID values that the add-in maps.
    /// </summary>
    public enum MsoAppLanguageID
    {
        msoLanguageIDInstall = 1,
        msoLanguageIDUI = 2,
        msoLanguageIDHelp = 3,
        msoLanguageIDExeMode = 4,
        msoLanguageIDUIPrevious = 5
    }
}
