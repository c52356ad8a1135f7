/*
 * Restricts hierarchies by origin: attribute hierarchies, user hierarchies, or all of them.
 */
namespace Ixvatro.Vivid.Model
{
    public enum HierarchyOriginRestriction
    {
        Attribute,
        User,
        All
    }
}
