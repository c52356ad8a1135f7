/*
 * Writes model changes back into the markup incrementally. The engine hands each recorded change
 * to the changed item, which edits its own element; new items first build their own element. The
 * helpers here are shared by those edits: renaming an element or attribute, creating and finding
 * the wrapper and sibling elements of a collection, computing indentation that matches the file,
 * and writing a reference as the shortest name that still resolves from the referring item.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Flow.FlowFramework.Engine
{
    public static class XmlEmitter
    {
        private const string FourSpaces = "    ";

        /// <summary>
        /// Writes a single-valued change into the item's XML and marks the item's file as changed.
        /// </summary>
        public static void IncrementalXmlEmitSingletonAction(AstEngineSingletonAction action, BimlFileManager bimlFileManager)
        {
            IFrameworkItem item = action.FrameworkItem;
            if (item.BoundXObject == null || item.BoundXObject.XObject == null)
            {
                return;
            }

            item.EmitXmlForAction(action, bimlFileManager);
            NotifyBimlFile(item);
        }

        /// <summary>
        /// Writes a collection change into the owner's XML: added or replacing items build their
        /// own element first, then the owner places, removes or moves the elements.
        /// </summary>
        public static void IncrementalXmlEmitCollectionAction(AstEngineCollectionAction action, BimlFileManager bimlFileManager)
        {
            IFrameworkItem item = action.FrameworkItem;
            if (item.BoundXObject == null || item.BoundXObject.XObject == null)
            {
                return;
            }

            if (action.ActionType == ActionType.CollectionAdd || action.ActionType == ActionType.CollectionReplace)
            {
                foreach (IFrameworkItem newItem in action.NewItems.OfType<IFrameworkItem>())
                {
                    newItem.EmitAllXml(bimlFileManager);
                }
            }

            item.EmitXmlForAction(action, bimlFileManager);
            NotifyBimlFile(item);
        }

        /// <summary>
        /// Renames an element in place; an attribute cannot be renamed, so it is replaced by one
        /// with the new name and the same value and annotations, which is returned.
        /// </summary>
        public static XObject ChangeXObjectName(XObject xObject, XName name)
        {
            var element = xObject as XElement;
            if (element != null)
            {
                element.Name = name;
                return element;
            }

            var attribute = xObject as XAttribute;
            if (attribute == null || attribute.Name == name)
            {
                return xObject;
            }

            var renamed = new XAttribute(name, attribute.Value);
            foreach (IFrameworkItem owner in attribute.Annotations<IFrameworkItem>())
            {
                renamed.AddAnnotation(owner);
            }

            if (attribute.Parent != null)
            {
                XElement parent = attribute.Parent;
                attribute.Remove();
                parent.Add(renamed);
            }

            return renamed;
        }

        /// <summary>
        /// Creates the wrapper element of a collection and binds the collection to it; the caller
        /// places it in the owner's element.
        /// </summary>
        public static XElement CreateCollectionXmlElement<T>(VulcanCollection<T> collection, string collectionName, string xmlNamespace)
        {
            var element = new XElement(XName.Get(collectionName, xmlNamespace ?? string.Empty));
            collection.BoundXObject = new XObjectMapping(element, collection.PropertyName ?? collectionName);
            return element;
        }

        /// <summary>
        /// With exactIndex, the element at index among the wrapper's child elements. Otherwise the
        /// sibling a new element at index is placed against: the first element for index 0 (the
        /// new one goes before it), else the element before index (the new one goes after it). A
        /// collection that has no wrapper yet but whose owner is bound gets one first. Null when
        /// there is no such element.
        /// </summary>
        public static XElement GetTargetCollectionXElement<T>(VulcanCollection<T> collection, int index, bool exactIndex = false)
        {
            XElement wrapper = collection.BoundXObject == null ? null : collection.BoundXObject.XObject as XElement;
            if (wrapper == null)
            {
                wrapper = CreateMissingWrapper(collection);
                if (wrapper == null)
                {
                    return null;
                }
            }

            return GetTargetCollectionXElement((IXObjectMappingProvider)collection, index, exactIndex);
        }

        /// <summary>
        /// The same for a collection known only by its binding; one with no wrapper element gives
        /// null.
        /// </summary>
        public static XElement GetTargetCollectionXElement(IXObjectMappingProvider collection, int index, bool exactIndex = false)
        {
            XElement wrapper = collection.BoundXObject == null ? null : collection.BoundXObject.XObject as XElement;
            if (wrapper == null)
            {
                return null;
            }

            var elements = wrapper.Elements().ToList();
            if (exactIndex)
            {
                return index >= 0 && index < elements.Count ? elements[index] : null;
            }

            if (index <= 0)
            {
                return elements.FirstOrDefault();
            }

            return index - 1 < elements.Count ? elements[index - 1] : elements.LastOrDefault();
        }

        /// <summary>
        /// Whitespace to put before an element inserted into element (indentLevel 1) or after it,
        /// before its closing tag or next sibling (indentLevel 0): a new line and the element's own
        /// indentation, plus indentLevel steps of a tab or four spaces. Null when element is null.
        /// </summary>
        public static XText GetLeftPadding(XElement element, int indentLevel, bool insertingElement = true, bool usesTabSpacing = true)
        {
            if (element == null)
            {
                return null;
            }

            string unit = usesTabSpacing ? "\t" : FourSpaces;
            string indentation = GetIndentation(element, unit);
            for (int level = 0; level < indentLevel; level++)
            {
                indentation += unit;
            }

            return new XText((insertingElement ? Environment.NewLine : string.Empty) + indentation);
        }

        /// <summary>
        /// True when the document indents with tabs, or has no indentation to tell by.
        /// </summary>
        public static bool UsesTabSpacing(XElement element)
        {
            if (element == null)
            {
                return true;
            }

            XElement root = element.AncestorsAndSelf().Last();
            foreach (XText text in root.DescendantNodesAndSelf().OfType<XText>().Where(node => node.Value.Trim().Length == 0 && node.Value.Contains("\n")))
            {
                string indentation = text.Value.Substring(text.Value.LastIndexOf('\n') + 1);
                if (indentation.StartsWith("\t", StringComparison.Ordinal))
                {
                    return true;
                }

                if (indentation.StartsWith(" ", StringComparison.Ordinal))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The name to write for a reference from referencingItem to referencedItem: its scoped
        /// name without the prefix of the innermost scope boundary around the referring item that
        /// also encloses the referenced one.
        /// </summary>
        public static string GetLeastQualifiedName(IReferenceableItem referencedItem, IFrameworkItem referencingItem)
        {
            if (referencedItem == null)
            {
                return string.Empty;
            }

            string scopedName = referencedItem.ScopedName ?? string.Empty;
            for (IScopeBoundary scope = referencingItem == null ? null : referencingItem.ScopeBoundary; scope != null; scope = scope.ScopeBoundary)
            {
                string prefix = scope.ScopedName + ".";
                if (!string.IsNullOrEmpty(scope.ScopedName) && scopedName.StartsWith(prefix, StringComparison.Ordinal))
                {
                    return scopedName.Substring(prefix.Length);
                }
            }

            return scopedName;
        }

        private static XElement CreateMissingWrapper<T>(VulcanCollection<T> collection)
        {
            var owner = collection.ParentItem;
            XElement ownerElement = owner == null || owner.BoundXObject == null ? null : owner.BoundXObject.XObject as XElement;
            if (ownerElement == null || string.IsNullOrEmpty(collection.PropertyName))
            {
                return null;
            }

            XElement wrapper = CreateCollectionXmlElement(collection, collection.PropertyName, ownerElement.Name.NamespaceName);
            bool usesTabs = UsesTabSpacing(ownerElement);
            XText left = ownerElement.Nodes().Any() ? new XText(usesTabs ? "\t" : FourSpaces) : GetLeftPadding(ownerElement, 1, true, usesTabs);
            ownerElement.Add(left, wrapper, GetLeftPadding(ownerElement, 0, true, usesTabs));
            return wrapper;
        }

        private static string GetIndentation(XElement element, string unit)
        {
            var previous = element.PreviousNode as XText;
            if (previous != null && previous.Value.Contains("\n") && previous.Value.Trim().Length == 0)
            {
                return previous.Value.Substring(previous.Value.LastIndexOf('\n') + 1);
            }

            return string.Concat(Enumerable.Repeat(unit, element.Ancestors().Count()));
        }

        /// <summary>
        /// Tells the file whose cached document holds the item's XML, else the nearest file up the
        /// tree, that its document was edited.
        /// </summary>
        private static void NotifyBimlFile(IFrameworkItem item)
        {
            XDocument document = item.BoundXObject.XObject.Document;
            BimlFile documentFile = document == null ? null : document.Annotation<BimlFile>();
            if (documentFile != null)
            {
                documentFile.NotifyXDocumentChanged();
                return;
            }

            for (IFrameworkItem current = item; current != null; current = current.ParentItem)
            {
                if (current.BimlFile != null)
                {
                    current.BimlFile.NotifyXDocumentChanged();
                    return;
                }
            }
        }
    }
}
