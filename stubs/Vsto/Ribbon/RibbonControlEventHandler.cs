/*
 * Stand-in for the add-in runtime's handler type of ribbon control events (clicks, menus
 * opening, text changes).
 */
namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// Handles an event raised by a ribbon control.
    /// </summary>
    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);
}
