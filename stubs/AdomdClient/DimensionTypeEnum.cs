/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient): the type of a dimension, with the
 * names the add-in uses and the MD_DIMTYPE numbers of the DIMENSION_TYPE column.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    /// <summary>
    /// The type of a dimension.
    /// </summary>
    public enum DimensionTypeEnum
    {
        Unknown = 0,
        Time = 1,
        Measure = 2,
        Other = 3,
        Quantitative = 5,
        Account = 6,
        Customer = 7,
        Product = 8,
        Scenario = 9,
        Utility = 10,
        Currency = 11,
        Rates = 12,
        Channel = 13,
        Promotion = 14,
        Organization = 15,
        BillOfMaterials = 16,
        Geography = 17
    }
}
