/*
 * Holds a reflected property together with an AstXNameBindingAttribute, both set once by the
 * constructor and exposed through private setters, so they travel as one value.
 */
using System.Reflection;
using Ixvatro.Flow.FlowFramework.Markup;

namespace Ixvatro.Flow.FlowFramework.Engine.Binding
{
    public class PropertyBindingAttributePair
    {
        public PropertyInfo Property { get; private set; }
        public AstXNameBindingAttribute BindingAttribute { get; private set; }

        public PropertyBindingAttributePair(PropertyInfo property, AstXNameBindingAttribute bindingAttribute)
        {
            Property = property;
            BindingAttribute = bindingAttribute;
        }
    }
}
