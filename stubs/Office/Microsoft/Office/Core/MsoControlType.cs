/*
 * Stand-in for Office interop (Microsoft.Office.Core): the MsoControlType enumeration, with only
 * the members that the add-in uses; values as in the Office type library.
 */
namespace Microsoft.Office.Core
{
    /// <summary>
    /// The MsoControlType values that the add-in maps.
    /// </summary>
    public enum MsoControlType
    {
        msoControlButton = 1,
        msoControlPopup = 10
    }
}
