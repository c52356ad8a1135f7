/*
 * Stand-in for Office interop (Microsoft.Office.Core): the CommandBarPopup interface, with only
 * the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Core
{
    /// <summary>
    /// Stands for a popup (submenu) on a command bar.
    /// </summary>
    public interface CommandBarPopup : CommandBarControl
    {
        CommandBarControls Controls { get; }
    }
}
