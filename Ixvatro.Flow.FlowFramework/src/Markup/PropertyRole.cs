/*
 * Marks whether a markup property defines an item or refers to one, and the finer roles model
 * classes give their properties (singleton, simple, attribute, child, primary value, reference by
 * name and the like).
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
