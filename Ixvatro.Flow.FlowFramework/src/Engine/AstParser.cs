/*
 * Binds markup to model items through the AstXNameBinding attributes on their properties. An
 * attribute value is converted to the property's type; a reference is queued as a BindingItem to
 * be resolved once every item is defined; a child element, or each element inside a wrapper named
 * after a collection property, becomes a new item of the type its element name stands for, parsed
 * the same way. Each item is bound to its element, and the element and its attributes are marked
 * with the item, so validation findings and edits find their way between the two.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Schema;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Flow.FlowFramework.Engine
{
    public static class AstParser
    {
        private const string SelfBindingName = "__self";

        /// <summary>
        /// Parses text that stands on its own into a new root item of rootType and binds its
        /// references against the root's own symbol table.
        /// </summary>
        public static IRootItem Parse(string text, string defaultNamespace, Type rootType, bool forceDisableIncrementalChangeTracking)
        {
            var unboundReferences = new UnboundReferences();
            IRootItem root = Parse(null, text, defaultNamespace, rootType, unboundReferences, forceDisableIncrementalChangeTracking, null, null);
            unboundReferences.ResolveAll(root.SymbolTable);
            return root;
        }

        /// <summary>
        /// Parses text into a new root item of rootType. With a schema set the text is validated
        /// first, findings going to validationReporter, and null is returned when it is not well
        /// formed. Empty text gives an empty root. Elements without a namespace are read as if they
        /// were in defaultNamespace.
        /// </summary>
        public static IRootItem Parse(BimlFile bimlFile, string text, string defaultNamespace, Type rootType, UnboundReferences unboundReferences, bool forceDisableIncrementalChangeTracking, XmlSchemaSet schemaSet, ValidationReporter validationReporter)
        {
            var languageSettings = new LanguageSettings(defaultNamespace, rootType) { ForceDisableIncrementalChangeTracking = forceDisableIncrementalChangeTracking };
            var root = (IRootItem)Utility.CreateFrameworkItemInstance(null, bimlFile, rootType, forceDisableIncrementalChangeTracking);
            if (string.IsNullOrWhiteSpace(text))
            {
                return root;
            }

            XDocument document;
            if (schemaSet != null && validationReporter != null)
            {
                document = BimlFileValidator.Validate(validationReporter, bimlFile == null ? null : bimlFile.Name, bimlFile == null ? null : bimlFile.FilePath, text, schemaSet);
                if (document == null)
                {
                    return null;
                }
            }
            else
            {
                document = XDocument.Load(new StringReader(text), LoadOptions.PreserveWhitespace | LoadOptions.SetLineInfo);
            }

            PatchNamespace(document.Root, defaultNamespace);
            ParseElement(document.Root, root, bimlFile, unboundReferences, languageSettings, false);
            return root;
        }

        /// <summary>
        /// Parses the file's document into rootItem, adding what the file defines to the root's
        /// collections.
        /// </summary>
        public static void ParseDocument(BimlFile bimlFile, IRootItem rootItem, UnboundReferences unboundReferences, LanguageSettings languageSettings)
        {
            XDocument document = bimlFile.XDocument;
            if (document == null || document.Root == null)
            {
                return;
            }

            PatchNamespace(document.Root, languageSettings.DefaultXmlNamespace);
            ParseElement(document.Root, rootItem, bimlFile, unboundReferences, languageSettings, true);
        }

        /// <summary>
        /// Binds element to item and reads every bound property from it. With mergeIntoItem, an
        /// item already bound to real XML keeps that binding and parsed children join its
        /// collections. Items below a root take bimlFile when they have no file; a root, which may
        /// span several files, keeps its own.
        /// </summary>
        public static void ParseElement(XElement element, IFrameworkItem item, BimlFile bimlFile, UnboundReferences unboundReferences, LanguageSettings languageSettings, bool mergeIntoItem)
        {
            string propertyName = item.BoundXObject == null ? null : item.BoundXObject.PropertyName;
            XElement boundElement = item.BoundXObject == null ? null : item.BoundXObject.XObject as XElement;
            if (!mergeIntoItem || boundElement == null || boundElement.Name.LocalName == "Placeholder")
            {
                item.BoundXObject = new XObjectMapping(element, propertyName);
            }

            element.RemoveAnnotations<IFrameworkItem>();
            element.AddAnnotation(item);
            if (bimlFile != null && item.BimlFile == null && item.ParentItem != null)
            {
                item.BimlFile = bimlFile;
            }

            foreach (PropertyInfo property in item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var binding = (AstXNameBindingAttribute)property.GetCustomAttributes(typeof(AstXNameBindingAttribute), true).FirstOrDefault();
                if (binding == null || binding.SchemaType == SchemaType.Unserialized || binding.SchemaType == SchemaType.Annotation)
                {
                    continue;
                }

                bool isCollection = typeof(IList).IsAssignableFrom(property.PropertyType) && property.PropertyType != typeof(string);
                if (binding.IsReference)
                {
                    ParseReference(element, item, property, binding, isCollection, bimlFile, unboundReferences);
                }
                else if (IsItemProperty(property, isCollection))
                {
                    ParseChildItems(element, item, property, binding, isCollection, bimlFile, unboundReferences, languageSettings, mergeIntoItem);
                }
                else
                {
                    ParseValue(element, item, property, binding);
                }
            }
        }

        private static void ParseReference(XElement element, IFrameworkItem item, PropertyInfo property, AstXNameBindingAttribute binding, bool isCollection, BimlFile bimlFile, UnboundReferences unboundReferences)
        {
            bool isLocalOnly = property.GetCustomAttributes(typeof(AstLocalOnlyScopeBindingAttribute), true).Length > 0;
            int tier = bimlFile == null ? 0 : bimlFile.Tier;
            if (isCollection)
            {
                XElement wrapper = element.Element(element.Name.Namespace + property.Name);
                var children = (wrapper ?? element).Elements(element.Name.Namespace + binding.Name).ToList();
                for (int index = 0; index < children.Count; index++)
                {
                    children[index].AddAnnotation(item);
                    unboundReferences.Add(new BindingItem(property, true, index, isLocalOnly, children[index], item, bimlFile, false, tier));
                }
            }
            else
            {
                XAttribute attribute = element.Attribute(binding.Name);
                if (attribute != null)
                {
                    attribute.AddAnnotation(item);
                    unboundReferences.Add(new BindingItem(property, false, -1, isLocalOnly, attribute, item, bimlFile, false, tier));
                }
            }
        }

        private static void ParseChildItems(XElement element, IFrameworkItem item, PropertyInfo property, AstXNameBindingAttribute binding, bool isCollection, BimlFile bimlFile, UnboundReferences unboundReferences, LanguageSettings languageSettings, bool mergeIntoItem)
        {
            XNamespace ns = element.Name.Namespace;
            if (!isCollection)
            {
                XElement child = element.Element(ns + binding.Name);
                IFrameworkItem childItem = child == null ? null : ParseChild(child, item, property, false, bimlFile, unboundReferences, languageSettings);
                if (childItem != null && property.CanWrite)
                {
                    property.SetValue(item, childItem, null);
                }

                return;
            }

            var list = property.GetValue(item, null) as IList;
            if (list == null)
            {
                return;
            }

            XElement wrapper = element.Element(ns + property.Name);
            var mappingProvider = list as IXObjectMappingProvider;
            if (wrapper != null && mappingProvider != null && (!mergeIntoItem || mappingProvider.BoundXObject == null || mappingProvider.BoundXObject.XObject == null))
            {
                mappingProvider.BoundXObject = new XObjectMapping(wrapper, property.Name);
            }

            int headIndex = 0;
            foreach (XElement child in (wrapper == null ? element.Elements(ns + binding.Name) : wrapper.Elements()).ToList())
            {
                IFrameworkItem childItem = ParseChild(child, item, property, true, bimlFile, unboundReferences, languageSettings);
                if (childItem == null)
                {
                    continue;
                }

                if (languageSettings.AddToHeadOfCollectionByDefault)
                {
                    list.Insert(headIndex++, childItem);
                }
                else
                {
                    list.Add(childItem);
                }
            }
        }

        private static IFrameworkItem ParseChild(XElement child, IFrameworkItem parentItem, PropertyInfo property, bool isCollection, BimlFile bimlFile, UnboundReferences unboundReferences, LanguageSettings languageSettings)
        {
            Type type = Utility.GetFrameworkItemType(property, child.Name.LocalName, isCollection);
            if (type == null)
            {
                return null;
            }

            IFrameworkItem childItem = Utility.CreateFrameworkItemInstance(parentItem, bimlFile, type, languageSettings.ForceDisableIncrementalChangeTracking);
            childItem.BoundXObject = new XObjectMapping(child, property.Name);
            ParseElement(child, childItem, bimlFile, unboundReferences, languageSettings, false);
            return childItem;
        }

        private static void ParseValue(XElement element, IFrameworkItem item, PropertyInfo property, AstXNameBindingAttribute binding)
        {
            if (!property.CanWrite)
            {
                return;
            }

            string text;
            if (binding.SchemaType == SchemaType.Self || binding.Name == SelfBindingName)
            {
                if (!element.Nodes().OfType<XText>().Any())
                {
                    return;
                }

                text = string.Concat(element.Nodes().OfType<XText>().Select(node => node.Value));
            }
            else if (binding.IsElement && element.Element(element.Name.Namespace + binding.Name) != null)
            {
                text = element.Element(element.Name.Namespace + binding.Name).Value;
            }
            else
            {
                XAttribute attribute = element.Attribute(binding.Name);
                if (attribute == null)
                {
                    return;
                }

                attribute.RemoveAnnotations<IFrameworkItem>();
                attribute.AddAnnotation(item);
                text = attribute.Value;
            }

            property.SetValue(item, ConvertValue(property.PropertyType, text), null);
        }

        /// <summary>
        /// Converts markup text to a property value: strings as they are, primitives through
        /// LiteralTypeConverter, types by name, anything else through its TypeConverter (which
        /// knows friendly enum values).
        /// </summary>
        public static object ConvertValue(Type type, string text)
        {
            if (type == typeof(string) || type == typeof(object))
            {
                return text;
            }

            object value;
            if (LiteralTypeConverter.TryConvert(type, text, false, out value))
            {
                return value;
            }

            if (type == typeof(Type))
            {
                return Type.GetType(text) ?? AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetType(text)).FirstOrDefault(found => found != null);
            }

            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
        }

        private static bool IsItemProperty(PropertyInfo property, bool isCollection)
        {
            Type type = property.PropertyType;
            if (isCollection)
            {
                Type list = type.GetInterfaces().FirstOrDefault(candidate => candidate.IsGenericType && candidate.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IList<>));
                type = list == null ? typeof(object) : list.GetGenericArguments()[0];
            }

            return typeof(IFrameworkItem).IsAssignableFrom(type);
        }

        /// <summary>
        /// Moves every element without a namespace into defaultNamespace.
        /// </summary>
        private static void PatchNamespace(XElement root, string defaultNamespace)
        {
            if (root == null || string.IsNullOrEmpty(defaultNamespace))
            {
                return;
            }

            foreach (XElement element in root.DescendantsAndSelf().Where(element => string.IsNullOrEmpty(element.Name.NamespaceName)))
            {
                element.Name = XName.Get(element.Name.LocalName, defaultNamespace);
            }
        }
    }
}
