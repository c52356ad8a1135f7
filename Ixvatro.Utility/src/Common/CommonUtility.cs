/*
 * Reflection helpers shared by the model code: whether a type or member carries an attribute, and
 * whether a type is a container of a given kind, such as any ICollection<>.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Ixvatro.Utility.Common
{
    /// <summary>
    /// Attribute and container checks over reflection data.
    /// </summary>
    public static class CommonUtility
    {
        /// <summary>
        /// True when the type or member carries an attribute of attributeType, inherited ones
        /// included.
        /// </summary>
        public static bool HasProperty(this ICustomAttributeProvider customAttributeProvider, Type attributeType)
        {
            return customAttributeProvider != null && customAttributeProvider.IsDefined(attributeType, true);
        }

        /// <summary>
        /// True when type is, derives from or implements containerType. For a constructed generic
        /// container only its generic definition counts, so ICollection&lt;object&gt; matches every
        /// ICollection&lt;T&gt;.
        /// </summary>
        public static bool IsContainerOf(Type containerType, Type type)
        {
            if (containerType == null || type == null)
            {
                return false;
            }

            if (!containerType.IsGenericType)
            {
                return containerType.IsAssignableFrom(type);
            }

            Type definition = containerType.GetGenericTypeDefinition();
            for (Type current = type; current != null; current = current.BaseType)
            {
                if (current.IsGenericType && current.GetGenericTypeDefinition() == definition)
                {
                    return true;
                }
            }

            return type.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == definition);
        }
    }
}
