/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the OLEObject interface, with only
 * the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for an embedded object.
    /// </summary>
    public interface OLEObject
    {
        object Delete();
        double Left { get; set; }
        double Top { get; set; }
        double Width { get; set; }
        double Height { get; set; }
        object Placement { get; set; }
        bool PrintObject { get; set; }
        object Select([Optional] object Replace);
    }
}
