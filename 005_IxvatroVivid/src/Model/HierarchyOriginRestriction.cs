/*
 * Restricts hierarchies by origin: attribute hierarchies or user hierarchies.
 */
namespace Ixvatro.Vivid.Model
{
    public enum HierarchyOriginRestriction
    {
        Attribute,
        User
    }
}
