/*
 * Says where a value sits in the schema: attribute, child, self or none.
 */
namespace Ixvatro.Flow.FlowFramework.Markup
{
    public enum SchemaType
    {
        Attribute,
        Child,
        Self,
        None,
        Element,
        DerivedItem,
        Default,
        String,
        Input,
        Unserialized,
        Annotation,
        ImplicitProperty,
        Node,
        Required
    }
}
