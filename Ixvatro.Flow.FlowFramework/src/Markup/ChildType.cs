/*
 * Classifies how a markup child is held: attribute, child definition, list, self or unknown.
 */
namespace Ixvatro.Flow.FlowFramework.Markup
{
    public enum ChildType
    {
        Unknown,
        Attribute,
        ChildDefinition,
        ListChildDefinition,
        Self,
    }
}
