/*
 * Stand-in for Office interop (Microsoft.Office.Core): the COMAddIns interface, with only the
 * members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
using System.Collections;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// Stands for the COM add-ins of the application.
    /// </summary>
    public interface COMAddIns : IEnumerable
    {
    }
}
