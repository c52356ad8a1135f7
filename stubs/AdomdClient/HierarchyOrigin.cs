/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient): the origin of a hierarchy. The numbers
 * are the HIERARCHY_ORIGIN bits (1 user, 2 attribute); a parent-child hierarchy carries both.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    /// <summary>
    /// Whether a hierarchy is user-defined, an attribute hierarchy or a parent-child hierarchy.
    /// </summary>
    public enum HierarchyOrigin
    {
        UserHierarchy = 1,
        AttributeHierarchy = 2,
        ParentChildHierarchy = 3
    }
}
