/*
 * Stand-in for the Office add-in runtime (Microsoft.Office.Tools.Excel): the site of a hosted
 * control, with only the members that the add-in calls.
 */
namespace Microsoft.Office.Tools.Excel
{
    /// <summary>
    /// Stands for the place a hosted control takes on a worksheet.
    /// </summary>
    public interface ControlSite
    {
        object Delete();
        double Left { get; set; }
        double Top { get; set; }
        double Width { get; set; }
        double Height { get; set; }
        object Placement { get; set; }
        bool PrintObject { get; set; }
        object Select(bool replace);
    }
}
