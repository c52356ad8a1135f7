/*
 * Dimension categories. Ordinals follow declaration order, so inserting a member shifts every
 * later value. Accounts sits at zero and is therefore the default.
 */
namespace Ixvatro.Vivid.Model
{
    /// <summary>
    /// Collection of allowed dimension types for icon mapping and drop behavior.
    /// </summary>
    public enum DimensionCacheType
    {
        Accounts,
        BillOfMaterials,
        Currency,
        Customers,
        Geography,
        Measure,
        Organization,
        Other,
        Products,
        Promotion,
        Channel,
        Quantitative,
        Rates,
        Scenario,
        Time,
        Unknown,
        Utility,
        Unassigned
    }
}
