/*
 * Reads a workflow definition file and builds its runnable workflows. The file holds a
 * PhaseWorkflowConfiguration element naming the default workflow, and PhaseWorkflow elements with
 * their Phase and IRFlowVector children, as in the FlowModel schema. Each phase is created from the
 * plugin its Name attribute names, with its PhaseParameter children as named constructor arguments
 * besides workflowUniqueName and runnableContext. Problems are reported to the context's reporter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Properties;

namespace Ixvatro.Flow.FlowFramework.Engine.Kernel
{
    public class PhaseWorkflowLoader
    {
        private readonly RunnableContext _runnableContext;
        private PhasePluginLoader _phasePluginLoader;

        /// <summary>
        /// Loads every workflow the file defines.
        /// </summary>
        public PhaseWorkflowLoader(string phaseWorkflowPath, RunnableContext runnableContext)
            : this(phaseWorkflowPath, null, runnableContext)
        {
        }

        /// <summary>
        /// Loads only the workflow named phaseWorkflowName, or every workflow when it is null.
        /// </summary>
        public PhaseWorkflowLoader(string phaseWorkflowPath, string phaseWorkflowName, RunnableContext runnableContext)
        {
            _runnableContext = runnableContext;
            PhaseWorkflowsByName = new Dictionary<string, PhaseWorkflow>(StringComparer.Ordinal);

            XDocument document;
            try
            {
                document = XDocument.Load(phaseWorkflowPath, LoadOptions.SetLineInfo);
            }
            catch (XmlException e)
            {
                runnableContext.ValidationReporter.Report(phaseWorkflowPath, phaseWorkflowPath, e.LineNumber, e.LinePosition, Severity.Error, e, e.Message);
                return;
            }

            XElement root = document.Root;
            DefaultWorkflowName = (string)root.Attribute("DefaultPhaseWorkflowName");
            foreach (XElement workflowElement in root.Descendants(root.Name.Namespace + "PhaseWorkflow"))
            {
                string name = (string)workflowElement.Attribute("Name");
                if (phaseWorkflowName != null && name != phaseWorkflowName)
                {
                    continue;
                }

                if (name == null || PhaseWorkflowsByName.ContainsKey(name))
                {
                    runnableContext.ValidationReporter.Report(phaseWorkflowPath, Severity.Error, Resources.ErrorAttemptedWorkflowDuplicatename, name);
                    continue;
                }

                PhaseWorkflowsByName.Add(name, LoadWorkflow(workflowElement, name));
            }
        }

        /// <summary>
        /// The workflow the file names as default; null when it names none.
        /// </summary>
        public string DefaultWorkflowName { get; private set; }

        public Dictionary<string, PhaseWorkflow> PhaseWorkflowsByName { get; private set; }

        private PhaseWorkflow LoadWorkflow(XElement workflowElement, string workflowName)
        {
            XNamespace ns = workflowElement.Name.Namespace;
            var workflow = new PhaseWorkflow(workflowName, _runnableContext);
            foreach (XElement phaseElement in workflowElement.Descendants(ns + "Phase"))
            {
                string phaseName = (string)phaseElement.Attribute("Name");
                string uniqueName = (string)phaseElement.Attribute("WorkflowUniqueName") ?? phaseName;
                var parameters = new Dictionary<string, object>(StringComparer.Ordinal)
                {
                    { "workflowUniqueName", workflowName },
                    { "runnableContext", _runnableContext }
                };
                foreach (XElement parameterElement in phaseElement.Elements(ns + "PhaseParameter"))
                {
                    AddParameter(parameters, parameterElement);
                }

                if (_phasePluginLoader == null)
                {
                    _phasePluginLoader = new PhasePluginLoader(_runnableContext);
                }

                IPhase phase = _phasePluginLoader.RetrievePhase(phaseName, parameters);
                if (phase != null)
                {
                    workflow.AddPhase(uniqueName, phase);
                }
            }

            foreach (XElement vectorElement in workflowElement.Descendants(ns + "IRFlowVector"))
            {
                workflow.AddFlowVector((string)vectorElement.Attribute("SourcePhaseName"), (string)vectorElement.Attribute("SinkPhaseName"));
            }

            return workflow;
        }

        /// <summary>
        /// Adds the parameter's text converted to the type its TypeName names (string by default).
        /// </summary>
        private void AddParameter(Dictionary<string, object> parameters, XElement parameterElement)
        {
            string name = (string)parameterElement.Attribute("Name");
            string typeName = (string)parameterElement.Attribute("TypeName") ?? "System.String";
            Type type = Type.GetType(typeName);
            if (type == null)
            {
                _runnableContext.ValidationReporter.Report(name, Severity.Error, Resources.ErrorInvalidPhaseParameterType, typeName);
                return;
            }

            if (name == null || parameters.ContainsKey(name))
            {
                _runnableContext.ValidationReporter.Report(name, Severity.Error, Resources.ErrorDuplicatePhaseParameterSpecified, name);
                return;
            }

            parameters.Add(name, AstParser.ConvertValue(type, parameterElement.Value));
        }
    }
}
