/*
 * Stand-in for the add-in runtime's handler type of a ribbon's own events (its load).
 */
namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// Handles an event raised by a ribbon.
    /// </summary>
    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);
}
