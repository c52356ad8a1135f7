/*
 * Stand-in for Office interop (Microsoft.Office.Core): the CommandBars interface, with only the
 * members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// Stands for the command bars (menus and context menus) of the application.
    /// </summary>
    public interface CommandBars
    {
        CommandBar this[object Index] { get; }
        CommandBarControl FindControl([Optional] object Type, [Optional] object Id, [Optional] object Tag, [Optional] object Visible);
        event _CommandBarsEvents_OnUpdateEventHandler OnUpdate;
    }
}
