/*
 * Stand-in for the Office add-in runtime (Microsoft.Office.Tools.Excel): the host worksheet
 * interface, with only the member that the add-in calls.
 */
namespace Microsoft.Office.Tools.Excel
{
    /// <summary>
    /// Stands for the runtime's host item over a worksheet, which holds its hosted controls.
    /// </summary>
    public interface Worksheet
    {
        ControlCollection Controls { get; }
    }
}
