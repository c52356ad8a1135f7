/*
 * Binds a class or struct to an XML schema type by namespace and local name. It precomputes the
 * same pair as a brace-qualified string and as an XmlQualifiedName.
 */
using System;
using System.Xml;
using System.Globalization;

namespace Ixvatro.Flow.FlowFramework.Markup
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class AstSchemaTypeBindingAttribute : Attribute
    {
        public string SchemaTypeName { get; private set; }

        public string LocalName { get; private set; }

        public string NamespaceName { get; private set; }

        public XmlQualifiedName XmlQualifiedName { get; private set; }

        public AstSchemaTypeBindingAttribute(string localName, string namespaceName)
        {
            this.LocalName = localName;
            this.NamespaceName = namespaceName;

            // Doubled braces are literal, so namespace "urn:x" and local name "T" give "{urn:x}T",
            // which ToString returns.
            this.SchemaTypeName = string.Format(CultureInfo.InvariantCulture, "{{{0}}}{1}", namespaceName, localName);

            this.XmlQualifiedName = new XmlQualifiedName(localName, namespaceName);
        }

        public override string ToString()
        {
            return this.SchemaTypeName;
        }
    }
}
