/*
 * Specialises the shared plugin loader so that problems found while registering plugin types go to
 * the engine's validation reporter. Each candidate type's TPluginAttribute attributes are
 * registered under two keys, the attribute object and its ToString text used as a friendly name.
 * Clashes on either key are reported as errors.
 */
#region Namespaces

using System;

using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Properties;
using Ixvatro.Utility.Files;

#endregion

namespace Ixvatro.Flow.FlowFramework.Utility
{
    /// <summary>
    /// Locator that searches over a set of assemblies to load the plugins that are available
    /// </summary>
    /// <typeparam name="TPlugin">The system type of the plugin</typeparam>
    /// <typeparam name="TPluginAttribute">The system type of the plugin's attribute</typeparam>
    public class PluginLoader<TPlugin, TPluginAttribute> : Ixvatro.Utility.Plugin.PluginLoader<TPlugin, TPluginAttribute> where TPluginAttribute : Attribute
    {
        /// <summary>
        /// Runnable Context from the Engine
        /// </summary>
        readonly RunnableContext runnableContext;

        /// <summary>
        /// Creates a plugin loader that reports problems to the given Runnable Context
        /// </summary>
        /// <param name="runnableContext">The Runnable Context from the Engine</param>
        /// <param name="pluginSubpath"></param>
        /// <param name="minAttributeCount">The minimum number of attributes required for the plugin type</param>
        /// <param name="maxAttributeCount">The maximum number of attributes required for the plugin type</param>
        public PluginLoader(RunnableContext runnableContext, string pluginSubpath, int minAttributeCount, int maxAttributeCount)
            : base(minAttributeCount, maxAttributeCount)
        {
            this.runnableContext = runnableContext;

            // With a null subpath the PluginFolder left by the base class is kept; otherwise it
            // points under the tool's folder.
            if(pluginSubpath != null) PluginFolder = PathManager.GetToolSubpath(pluginSubpath);
        }

        /// <summary>
        /// Checks to verify that the inbound type is actually the type of plugin for this loader
        /// and that all the friendly names for the plugin are unique across all the plugins
        /// Reports an error to the Runnable Context if not unique
        /// </summary>
        /// <param name="attributeList">The array to check the attributes against</param>
        /// <param name="type">The type to check</param>
        protected override void PopulatePluginTypesLists(object[] attributeList, Type type)
        {
            // A type with no matching attributes is not a plugin and is ignored without any
            // report.
            if (attributeList != null && attributeList.Length > 0)
            {
                // An attribute count outside the min/max range only warns; the type is still
                // registered below.
                if (attributeList.Length > MaxAttributeCount || attributeList.Length < MinAttributeCount)
                    runnableContext.ValidationReporter.Report(Severity.Warning, Resources.WarningMultiplePhaseFriendlyNames, type.AssemblyQualifiedName);

                // Each attribute registers the type under both lookups. For example, a type with
                // two attributes whose text is A and B adds two entries to each map.
                foreach (TPluginAttribute attribute in attributeList)
                {
                    string friendlyName = attribute.ToString();

                    // A duplicate is reported as an error before Add is attempted, so the report
                    // comes first, whatever Add then does with the repeated key.
                    if (PluginTypesByAttribute.ContainsKey(attribute))
                        runnableContext.ValidationReporter.Report(Severity.Error, Resources.ErrorDuplicatePhaseFriendlyNameFound, friendlyName);

                    PluginTypesByAttribute.Add(attribute, type);

                    if (PluginTypesByAttributeString.ContainsKey(friendlyName))
                        runnableContext.ValidationReporter.Report(Severity.Error, Resources.ErrorDuplicatePhaseFriendlyNameFound, friendlyName);

                    PluginTypesByAttributeString.Add(friendlyName, type);
                }
            }
        }
    }
}
