/*
 * Marks whether a markup property defines an item or refers to one.
 */
namespace Ixvatro.Flow.FlowFramework.Markup
{
    public enum PropertyRole
    {
        Definition,
        Reference,
        Default,
        Singleton,
        Simple,
        Normal,
        Attribute,
        Property,
        PropertyValue,
        SingleProperty,
        Common,
        Child,
        PrimaryValue,
        StringReference,
        ReferenceName,
        AstCollectionProperty
    }
}
