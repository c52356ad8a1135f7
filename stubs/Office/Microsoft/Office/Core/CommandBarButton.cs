/*
 * Stand-in for Office interop (Microsoft.Office.Core): the CommandBarButton interface, with only
 * the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Core
{
    /// <summary>
    /// Stands for a button on a command bar.
    /// </summary>
    public interface CommandBarButton : CommandBarControl
    {
        string TooltipText { get; set; }
        bool Visible { get; set; }
        void Execute();
        event _CommandBarButtonEvents_ClickEventHandler Click;
    }
}
