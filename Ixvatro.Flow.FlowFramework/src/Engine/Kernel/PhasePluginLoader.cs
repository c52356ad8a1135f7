/*
 * Resolves a phase name to a plugin type and constructs that phase from a dictionary of named
 * arguments. The constructor fills the plugin lookup tables once, before any lookup runs. A name
 * is first matched as a friendly name and then as a full type name. The first public constructor
 * whose parameters exactly match the dictionary is invoked. Any failure is reported and yields
 * null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Ixvatro.Flow.FlowFramework.Utility;

namespace Ixvatro.Flow.FlowFramework.Engine.Kernel
{
    public class PhasePluginLoader
    {
        private readonly PluginLoader<IPhase, PhaseFriendlyNameAttribute> pluginLoader;
        private readonly RunnableContext runnableContext;

        public PhasePluginLoader(RunnableContext runnableContext)
        {
            this.runnableContext = runnableContext;
            this.pluginLoader = new PluginLoader<IPhase, PhaseFriendlyNameAttribute>(runnableContext, String.Empty, 1, 1);
            // Loading here guarantees both lookup tables are populated before RetrievePhaseType
            // reads them.
            this.pluginLoader.LoadPlugins();
        }

        private Type RetrievePhaseType(String phaseName)
        {
            Type retValue;
            // A friendly name takes precedence, so a friendly name equal to another type's full
            // name hides that type.
            if (this.pluginLoader.PluginTypesByAttributeString.ContainsKey(phaseName))
            {
                retValue = this.pluginLoader.PluginTypesByAttributeString[phaseName];
            }
            else if (this.pluginLoader.PluginTypesByFullName.ContainsKey(phaseName))
            {
                retValue = this.pluginLoader.PluginTypesByFullName[phaseName];
            }
            else
            {
                var message = String.Format(CultureInfo.InvariantCulture, FlowFramework.Properties.Resources.ErrorSpecifiedPhaseNameNotFound, phaseName);
                this.runnableContext.ValidationReporter.Report(Severity.Message, message);
                // The unknown name is reported only as a message here, because RetrievePhase then
                // also reports an error for it.
                retValue = null;
            }

            return retValue;
        }
    
        public IPhase RetrievePhase(String phaseName, IDictionary<String, Object> phaseParameters)
        {

            Type phaseType = RetrievePhaseType(phaseName);
            if (phaseType != null)
            {
                var constructorInfos = phaseType.GetConstructors();

                foreach (var constructorInfo in constructorInfos)
                {
                    var parametersMatch = true;
                    var parameterInfos = constructorInfo.GetParameters();
                    foreach (var parameterInfo in parameterInfos)
                    {
                        // Types must match exactly, so a subclass or an interface implementation
                        // does not qualify: for a parameter int depth, a boxed 3L (long) fails.
                        if (!phaseParameters.ContainsKey(parameterInfo.Name) ||
                            !phaseParameters[parameterInfo.Name].GetType().Equals(parameterInfo.ParameterType))
                        {
                            parametersMatch = false;
                            break;
                        }
                    }

                    // Requiring equal counts rejects dictionaries with extra entries;
                    // {"path":"a","depth":3} fits only a constructor (string path, int depth).
                    if (parametersMatch && phaseParameters.Count == parameterInfos.Length)
                    {
                        var parametersToPass = new Object[parameterInfos.LongLength];
                        for (int i = 0; i < parameterInfos.LongLength; i++)
                        {
                            var parameterName = parameterInfos[i].Name;
                            // Arguments are placed by parameter name, so the dictionary's order
                            // never matters.
                            parametersToPass[i] = phaseParameters[parameterName];
                        }

                        return (IPhase)constructorInfo.Invoke(parametersToPass);
                    }
                }
            }

            // This point is reached both when the name is unknown and when no constructor matches.
            this.runnableContext.ValidationReporter.Report(Severity.Error, FlowFramework.Properties.Resources.ErrorPhaseLacksSpecifiedConstructor, phaseName);
            return null;
        }
    }
}
