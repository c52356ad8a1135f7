/*
 * Binds a model property to markup: the XML name it is read from and written to, whether it
 * defines an item or refers to one, where it sits in the schema (attribute, child element, the
 * element's own text), and whether it is written as child elements. SubtypeOverride names the concrete item
 * type to create when the property's own type is too general.
 */
using System;

namespace Ixvatro.Flow.FlowFramework.Markup
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class AstXNameBindingAttribute : Attribute
    {
        public AstXNameBindingAttribute(string name)
            : this(name, PropertyRole.Default, SchemaType.Default, false)
        {
        }

        public AstXNameBindingAttribute(string name, PropertyRole propertyRole)
            : this(name, propertyRole, SchemaType.Default, false)
        {
        }

        public AstXNameBindingAttribute(string name, PropertyRole propertyRole, SchemaType schemaType)
            : this(name, propertyRole, schemaType, false)
        {
        }

        public AstXNameBindingAttribute(string name, PropertyRole propertyRole, SchemaType schemaType, bool isElement)
        {
            Name = name;
            PropertyRole = propertyRole;
            SchemaType = schemaType;
            IsElement = isElement;
        }

        /// <summary>
        /// XML name of the attribute, or of each child element.
        /// </summary>
        public string Name { get; private set; }

        public PropertyRole PropertyRole { get; private set; }

        public SchemaType SchemaType { get; private set; }

        /// <summary>
        /// True when the value is written as child elements rather than as an attribute.
        /// </summary>
        public bool IsElement { get; private set; }

        public Type SubtypeOverride { get; set; }

        /// <summary>
        /// True when the property holds references to items defined elsewhere.
        /// </summary>
        public bool IsReference
        {
            get { return PropertyRole == PropertyRole.Reference || PropertyRole == PropertyRole.ReferenceName; }
        }
    }
}
