/*
 * Stand-in for Office interop (Microsoft.Office.Core): the LanguageSettings interface, with only
 * the members that the add-in calls. The in-memory Excel in OfficeStandIn implements it.
 */
namespace Microsoft.Office.Core
{
    /// <summary>
    /// Stands for the language settings of the application.
    /// </summary>
    public interface LanguageSettings
    {
        int get_LanguageID(MsoAppLanguageID Id);
    }
}
