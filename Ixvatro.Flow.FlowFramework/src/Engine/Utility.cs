/*
 * Helpers the parser, the merge code and the model classes share: creating an item of a given type
 * under a parent, finding the item type a markup element stands for, moving the bound XML from a
 * parsed item to the item it is merged into, expanding input paths into file lists, and telling
 * empty values from set ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Flow.FlowFramework.Engine
{
    public static class Utility
    {
        private static readonly Dictionary<Tuple<PropertyInfo, string>, Type> FrameworkItemTypes = new Dictionary<Tuple<PropertyInfo, string>, Type>();

        /// <summary>
        /// Creates an item of type through its constructor taking the parent item. The item takes
        /// bimlFile when one is given, else the parent's file.
        /// </summary>
        public static IFrameworkItem CreateFrameworkItemInstance(IFrameworkItem parentItem, BimlFile bimlFile, Type type, bool forceDisableIncrementalChangeTracking)
        {
            ConstructorInfo constructor = type.GetConstructor(new[] { typeof(IFrameworkItem) });
            if (constructor == null)
            {
                throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Type {0} has no constructor taking a parent item.", type));
            }

            var item = (IFrameworkItem)constructor.Invoke(new object[] { parentItem });
            if (bimlFile != null)
            {
                item.BimlFile = bimlFile;
            }

            item.ForceDisableIncrementalChangeTracking = forceDisableIncrementalChangeTracking;
            return item;
        }

        /// <summary>
        /// The concrete item type for a child element named elementName under property: the
        /// binding's SubtypeOverride, else a type assignable to the property's item type whose name
        /// is the element name, else the item type itself when the element carries the binding's
        /// name and the type can be created. Null when no type fits.
        /// </summary>
        public static Type GetFrameworkItemType(PropertyInfo property, string elementName, bool isCollection)
        {
            var key = Tuple.Create(property, elementName);
            lock (FrameworkItemTypes)
            {
                Type cached;
                if (FrameworkItemTypes.TryGetValue(key, out cached))
                {
                    return cached;
                }
            }

            var binding = (AstXNameBindingAttribute)property.GetCustomAttributes(typeof(AstXNameBindingAttribute), true).FirstOrDefault();
            Type itemType = GetItemType(property.PropertyType, isCollection);
            Type result = binding != null && binding.SubtypeOverride != null ? binding.SubtypeOverride : null;
            if (result == null)
            {
                result = GetLoadableTypes(itemType.Assembly).FirstOrDefault(type => type.Name == elementName && IsCreatable(type) && itemType.IsAssignableFrom(type));
            }

            if (result == null && IsCreatable(itemType) && (itemType.Name == elementName || (binding != null && binding.Name == elementName)))
            {
                result = itemType;
            }

            lock (FrameworkItemTypes)
            {
                FrameworkItemTypes[key] = result;
            }

            return result;
        }

        /// <summary>
        /// Binds target to the XML that source was read from, keeping target's property name, and
        /// marks that XML as belonging to target.
        /// </summary>
        public static void MergeBoundXObjects(IXObjectMappingProvider source, IXObjectMappingProvider target)
        {
            if (source == null || target == null || source.BoundXObject == null)
            {
                return;
            }

            XObject xObject = source.BoundXObject.XObject;
            string propertyName = target.BoundXObject != null && target.BoundXObject.PropertyName != null ? target.BoundXObject.PropertyName : source.BoundXObject.PropertyName;
            target.BoundXObject = new XObjectMapping(xObject, propertyName);
            var item = target as IFrameworkItem;
            if (xObject != null && item != null)
            {
                xObject.RemoveAnnotations<IFrameworkItem>();
                xObject.AddAnnotation(item);
            }
        }

        /// <summary>
        /// Expands each path: a folder gives its .biml files (subfolders included), a pattern such
        /// as dir\*.xml the matching files, and a file itself. Null gives nothing.
        /// </summary>
        public static IEnumerable<string> FileListFromInputPaths(IEnumerable<string> inputPaths)
        {
            var files = new List<string>();
            if (inputPaths == null)
            {
                return files;
            }

            foreach (string inputPath in inputPaths.Where(path => !string.IsNullOrEmpty(path)))
            {
                string path = Environment.ExpandEnvironmentVariables(inputPath);
                if (Directory.Exists(path))
                {
                    files.AddRange(Directory.GetFiles(path, "*.biml", SearchOption.AllDirectories).OrderBy(file => file, StringComparer.Ordinal));
                }
                else if (path.IndexOfAny(new[] { '*', '?' }) >= 0)
                {
                    string directory = Path.GetDirectoryName(path);
                    directory = string.IsNullOrEmpty(directory) ? "." : directory;
                    if (Directory.Exists(directory))
                    {
                        files.AddRange(Directory.GetFiles(directory, Path.GetFileName(path)).OrderBy(file => file, StringComparer.Ordinal));
                    }
                }
                else
                {
                    files.Add(path);
                }
            }

            return files.Select(Path.GetFullPath).Distinct().ToList();
        }

        /// <summary>
        /// True for null, an empty string and an empty collection.
        /// </summary>
        public static bool IsNullOrEmpty(object value)
        {
            if (value == null)
            {
                return true;
            }

            var text = value as string;
            if (text != null)
            {
                return text.Length == 0;
            }

            var collection = value as ICollection;
            return collection != null && collection.Count == 0;
        }

        private static Type GetItemType(Type propertyType, bool isCollection)
        {
            if (isCollection)
            {
                Type list = propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(IList<>)
                    ? propertyType
                    : propertyType.GetInterfaces().FirstOrDefault(type => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IList<>));
                if (list != null)
                {
                    return list.GetGenericArguments()[0];
                }
            }

            return propertyType;
        }

        private static bool IsCreatable(Type type)
        {
            return !type.IsAbstract && !type.IsInterface && typeof(IFrameworkItem).IsAssignableFrom(type) && type.GetConstructor(new[] { typeof(IFrameworkItem) }) != null;
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                return exception.Types.Where(type => type != null);
            }
        }
    }
}
