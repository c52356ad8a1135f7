/*
 * Says where a value sits in the schema: attribute, child, self or none, and the further kinds
 * model classes use (element, derived item, string, input, unserialized, annotation and others).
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
