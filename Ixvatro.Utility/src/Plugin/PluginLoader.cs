/*
 * Finds the plug-ins of one kind: every concrete type that derives from or implements TPlugin, in
 * the assemblies already loaded and in those found in the plug-in folder. Each plug-in is listed
 * by its full type name and, when it carries between MinAttributeCount and MaxAttributeCount
 * attributes of type TPluginAttribute, by each attribute and by each attribute's text. Derived
 * loaders change how a type is registered by overriding PopulatePluginTypesLists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Ixvatro.Utility.Files;

namespace Ixvatro.Utility.Plugin
{
    /// <summary>
    /// Loads and indexes the plug-in types of one kind.
    /// </summary>
    /// <typeparam name="TPlugin">Type every plug-in derives from or implements</typeparam>
    /// <typeparam name="TPluginAttribute">Attribute that names a plug-in</typeparam>
    public class PluginLoader<TPlugin, TPluginAttribute> where TPluginAttribute : Attribute
    {
        /// <summary>
        /// Creates a loader that searches the tool's folder and accepts plug-ins carrying between
        /// minAttributeCount and maxAttributeCount naming attributes.
        /// </summary>
        public PluginLoader(int minAttributeCount, int maxAttributeCount)
        {
            MinAttributeCount = minAttributeCount;
            MaxAttributeCount = maxAttributeCount;
            PluginFolder = PathManager.GetToolSubpath(string.Empty);
            PluginTypesByAttribute = new Dictionary<TPluginAttribute, Type>();
            PluginTypesByAttributeString = new Dictionary<string, Type>();
            PluginTypesByFullName = new Dictionary<string, Type>();
        }

        /// <summary>
        /// Folder whose assemblies are searched besides the loaded ones.
        /// </summary>
        public string PluginFolder { get; set; }

        /// <summary>
        /// Fewest naming attributes a plug-in is listed with.
        /// </summary>
        public int MinAttributeCount { get; private set; }

        /// <summary>
        /// Most naming attributes a plug-in is listed with.
        /// </summary>
        public int MaxAttributeCount { get; private set; }

        /// <summary>
        /// Plug-in types by naming attribute.
        /// </summary>
        public Dictionary<TPluginAttribute, Type> PluginTypesByAttribute { get; private set; }

        /// <summary>
        /// Plug-in types by the text of their naming attributes.
        /// </summary>
        public Dictionary<string, Type> PluginTypesByAttributeString { get; private set; }

        /// <summary>
        /// Plug-in types by full type name.
        /// </summary>
        public Dictionary<string, Type> PluginTypesByFullName { get; private set; }

        /// <summary>
        /// Empties the lists and fills them again from the loaded assemblies and the assemblies
        /// of the plug-in folder; an assembly that cannot be loaded or read is skipped.
        /// </summary>
        public void LoadPlugins()
        {
            PluginTypesByAttribute.Clear();
            PluginTypesByAttributeString.Clear();
            PluginTypesByFullName.Clear();

            foreach (Assembly assembly in GetAssemblies())
            {
                foreach (Type type in GetTypes(assembly))
                {
                    if (IsPluginType(type))
                    {
                        PluginTypesByFullName[type.FullName] = type;
                        PopulatePluginTypesLists(type.GetCustomAttributes(typeof(TPluginAttribute), false), type);
                    }
                }
            }
        }

        /// <summary>
        /// Lists type under each of its naming attributes and their texts when their number is
        /// within the allowed range; the first type listed under a name keeps it.
        /// </summary>
        /// <param name="attributeList">The naming attributes of the type</param>
        /// <param name="type">The plug-in type</param>
        protected virtual void PopulatePluginTypesLists(object[] attributeList, Type type)
        {
            if (attributeList == null || attributeList.Length == 0 || attributeList.Length < MinAttributeCount || attributeList.Length > MaxAttributeCount)
            {
                return;
            }

            foreach (TPluginAttribute attribute in attributeList)
            {
                if (!PluginTypesByAttribute.ContainsKey(attribute))
                {
                    PluginTypesByAttribute.Add(attribute, type);
                }

                string text = attribute.ToString();
                if (!PluginTypesByAttributeString.ContainsKey(text))
                {
                    PluginTypesByAttributeString.Add(text, type);
                }
            }
        }

        /// <summary>
        /// The loaded assemblies, then those of the plug-in folder not loaded yet.
        /// </summary>
        private IEnumerable<Assembly> GetAssemblies()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToList();
            var loadedNames = new HashSet<string>(assemblies.Select(a => a.GetName().Name), StringComparer.OrdinalIgnoreCase);

            if (!string.IsNullOrEmpty(PluginFolder) && Directory.Exists(PluginFolder))
            {
                foreach (string path in Directory.GetFiles(PluginFolder, "*.dll"))
                {
                    if (loadedNames.Contains(Path.GetFileNameWithoutExtension(path)))
                    {
                        continue;
                    }

                    try
                    {
                        assemblies.Add(Assembly.LoadFrom(path));
                    }
                    catch (BadImageFormatException)
                    {
                    }
                    catch (FileLoadException)
                    {
                    }
                }
            }

            return assemblies;
        }

        /// <summary>
        /// True for a concrete TPlugin class; false for a type whose members' types cannot be
        /// loaded, such as a WPF control where the runtime has no WPF.
        /// </summary>
        private static bool IsPluginType(Type type)
        {
            try
            {
                return type.IsClass && !type.IsAbstract && typeof(TPlugin).IsAssignableFrom(type);
            }
            catch (TypeLoadException)
            {
                return false;
            }
            catch (FileNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// The types of an assembly that can be loaded.
        /// </summary>
        private static IEnumerable<Type> GetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                return exception.Types.Where(t => t != null);
            }
        }
    }
}
