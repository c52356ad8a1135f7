/*
 * Merges the results of a phase's predecessors into the one IR the phase runs on: a single result
 * is used as it is, several markup IRs become one holding all their files and settings, and
 * anything else cannot be merged and is reported.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Properties;

namespace Ixvatro.Flow.FlowFramework.Utility
{
    public static class IRUtility
    {
        public static IIR MergeIRList(RunnableContext runnableContext, string phaseName, Collection<IIR> irList)
        {
            var inputs = irList == null ? new IIR[0] : irList.Where(ir => ir != null).ToArray();
            if (inputs.Length == 0)
            {
                runnableContext.ValidationReporter.Report(phaseName, Severity.Error, Resources.ErrorPhaseInputIRListEmpty, phaseName);
                return null;
            }

            if (inputs.Length == 1)
            {
                return inputs[0];
            }

            if (inputs.All(ir => ir is XmlIR))
            {
                var merged = (XmlIR)inputs[0].Clone();
                foreach (XmlIR xmlIR in inputs.Skip(1))
                {
                    foreach (BimlFile bimlFile in xmlIR.BimlFiles.Where(file => !merged.BimlFiles.Contains(file)))
                    {
                        merged.AddXml(bimlFile);
                    }

                    foreach (var setting in xmlIR.CompilerSettings)
                    {
                        merged.CompilerSettings[setting.Key] = setting.Value;
                    }
                }

                return merged;
            }

            runnableContext.ValidationReporter.Report(phaseName, Severity.Error, Resources.ErrorIRMergingNotYetSupported);
            return inputs[0];
        }
    }
}
