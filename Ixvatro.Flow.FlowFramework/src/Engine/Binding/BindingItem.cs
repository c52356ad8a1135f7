/*
 * One reference read from markup and not yet bound to an item: the property it goes to, the item
 * that owns the property, and the XML node that holds the referenced name. Resolve looks the name
 * up in a symbol table and writes the item into the property, or into the list at the recorded
 * index; ForceNull clears a single-valued property whose reference stays unresolved.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Flow.FlowFramework.Engine.Binding
{
    public class BindingItem
    {
        /// <param name="boundProperty">Property that receives the referenced item.</param>
        /// <param name="isCollection">True when the property holds a list of references.</param>
        /// <param name="collectionIndex">Position in that list the item goes to.</param>
        /// <param name="isLocalOnlyScope">True when the name is resolved only under the item's own scope boundaries.</param>
        /// <param name="xObject">Attribute or element whose value is the referenced name.</param>
        /// <param name="parentItem">Item that owns the property.</param>
        /// <param name="bimlFile">File the reference was read from; the parent's file when null.</param>
        /// <param name="isHighPriority">True when the reference may be resolved before a merge.</param>
        /// <param name="tier">Tier of the file the reference was read from.</param>
        public BindingItem(PropertyInfo boundProperty, bool isCollection, int collectionIndex, bool isLocalOnlyScope, XObject xObject, IFrameworkItem parentItem, BimlFile bimlFile, bool isHighPriority, int tier)
        {
            BoundProperty = boundProperty;
            IsCollection = isCollection;
            CollectionIndex = collectionIndex;
            IsLocalOnlyScope = isLocalOnlyScope;
            XObject = xObject;
            ParentItem = parentItem;
            _bimlFile = bimlFile;
            IsHighPriority = isHighPriority;
            Tier = tier;
        }

        private readonly BimlFile _bimlFile;

        public PropertyInfo BoundProperty { get; private set; }

        public bool IsCollection { get; private set; }

        public int CollectionIndex { get; private set; }

        public bool IsLocalOnlyScope { get; private set; }

        public bool IsHighPriority { get; private set; }

        public int Tier { get; private set; }

        public XObject XObject { get; set; }

        /// <summary>
        /// Moved to the surviving item when the item that read the reference is merged into another.
        /// </summary>
        public IFrameworkItem ParentItem { get; set; }

        public BimlFile BimlFile
        {
            get { return _bimlFile ?? (ParentItem == null ? null : ParentItem.BimlFile); }
        }

        /// <summary>
        /// The referenced name as written: the attribute value or the element text.
        /// </summary>
        public string XValue
        {
            get
            {
                var attribute = XObject as XAttribute;
                if (attribute != null)
                {
                    return attribute.Value;
                }

                var element = XObject as XElement;
                return element == null ? null : element.Value;
            }
        }

        /// <summary>
        /// The type the referenced item must have: the property type, or the list's item type.
        /// </summary>
        public Type TargetType
        {
            get
            {
                Type type = BoundProperty.PropertyType;
                return IsCollection && type.IsGenericType ? type.GetGenericArguments()[0] : type;
            }
        }

        /// <summary>
        /// Binds the reference when symbolTable defines a matching item and returns true; returns
        /// false and changes nothing otherwise.
        /// </summary>
        public bool Resolve(SymbolTable symbolTable)
        {
            if (symbolTable == null || ParentItem == null)
            {
                return false;
            }

            IReferenceableItem item = IsLocalOnlyScope
                ? ResolveLocal(symbolTable)
                : symbolTable.Resolve(ParentItem, XValue, TargetType);
            if (item == null)
            {
                return false;
            }

            if (IsCollection)
            {
                var list = (IList)BoundProperty.GetValue(ParentItem, null);
                if (CollectionIndex >= 0 && CollectionIndex < list.Count && list[CollectionIndex] == null)
                {
                    list[CollectionIndex] = item;
                }
                else
                {
                    list.Insert(Math.Max(0, Math.Min(CollectionIndex, list.Count)), item);
                }
            }
            else
            {
                BoundProperty.SetValue(ParentItem, item, null);
            }

            return true;
        }

        private IReferenceableItem ResolveLocal(SymbolTable symbolTable)
        {
            foreach (IScopeBoundary boundary in ParentItem.BindingScopeBoundaries())
            {
                if (boundary != null)
                {
                    var item = symbolTable[TargetType, boundary.ScopedName + "." + XValue];
                    if (item != null)
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Clears a single-valued property so it holds no stale item while its reference is unbound.
        /// </summary>
        public void ForceNull()
        {
            if (!IsCollection && ParentItem != null && BoundProperty.CanWrite && BoundProperty.GetValue(ParentItem, null) != null)
            {
                BoundProperty.SetValue(ParentItem, null, null);
            }
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.{1} -> {2}", ParentItem, BoundProperty.Name, XValue);
        }
    }
}
