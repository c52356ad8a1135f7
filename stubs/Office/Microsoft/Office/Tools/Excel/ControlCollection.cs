/*
 * Stand-in for the Office add-in runtime (Microsoft.Office.Tools.Excel): the hosted-control
 * collection of a worksheet, with only the members that the add-in calls.
 */
using System.Collections;

namespace Microsoft.Office.Tools.Excel
{
    /// <summary>
    /// Stands for the Windows Forms controls hosted on a worksheet.
    /// </summary>
    public interface ControlCollection : IEnumerable
    {
        ControlSite AddControl(System.Windows.Forms.Control control, double left, double top, double width, double height, string name);
        void Remove(string name);
        void Remove(object control);
    }
}
