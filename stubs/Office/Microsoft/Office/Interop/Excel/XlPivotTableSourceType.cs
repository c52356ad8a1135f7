/*
 * Stand-in for Excel interop (Microsoft.Office.Interop.Excel): the XlPivotTableSourceType
 * enumeration, with only the members that the add-in uses; values as in the Office type library.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The XlPivotTableSourceType values that the add-in maps.
    /// </summary>
    public enum XlPivotTableSourceType
    {
        xlDatabase = 1,
        xlExternal = 2,
        xlConsolidation = 3,
        xlScenario = 4,
        xlPivotTable = -4148
    }
}
