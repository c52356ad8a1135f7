/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the Name interface, with only the
 * members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands for a defined name.
    /// </summary>
    public interface Name
    {
        string Name { get; set; }
        Range RefersToRange { get; }
    }
}
