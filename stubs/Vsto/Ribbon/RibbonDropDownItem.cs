/*
 * Stand-in for the add-in runtime's drop-down item: one entry of a ribbon combo box.
 */
namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// An entry in a ribbon combo box's list.
    /// </summary>
    public class RibbonDropDownItem : RibbonControl
    {
    }
}
