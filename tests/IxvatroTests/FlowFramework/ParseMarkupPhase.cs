/*
 * Phase plug-in for the tests' workflows: parses every markup file of an XmlIR into a workflow
 * configuration model, validating each against the IR's schema first and reporting the references
 * it cannot bind, and hands the model on as an AstIR.
 */
using System;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.CoreModel.Workflow;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Validation;

namespace IxvatroTests.FlowFramework
{
    /// <summary>
    /// Turns markup files into a model.
    /// </summary>
    [PhaseFriendlyName("ParseMarkupPhase")]
    public class ParseMarkupPhase : BasicPhase
    {
        public ParseMarkupPhase(string workflowUniqueName, RunnableContext runnableContext)
            : base(workflowUniqueName, runnableContext)
        {
        }

        public override string Name
        {
            get { return "ParseMarkupPhase"; }
        }

        public override Type InputIRType
        {
            get { return typeof(XmlIR); }
        }

        public override IIR Execute(IIR predecessorIR)
        {
            var xmlIR = (XmlIR)predecessorIR;
            var root = new PhaseWorkflowConfiguration(null);
            var unboundReferences = new UnboundReferences();
            foreach (BimlFile bimlFile in xmlIR.BimlFiles)
            {
                if (xmlIR.SchemaSet != null)
                {
                    BimlFileValidator.Validate(RunnableContext.ValidationReporter, bimlFile, xmlIR.SchemaSet);
                }

                AstParser.ParseDocument(bimlFile, root, unboundReferences, new LanguageSettings(FlowTestData.Namespace, typeof(PhaseWorkflowConfiguration)));
            }

            unboundReferences.ResolveAll(root.SymbolTable);
            UnboundReferencesValidator.Validate(RunnableContext.ValidationReporter, unboundReferences);
            return new AstIR(root, unboundReferences, xmlIR.CompilerSettings);
        }
    }
}
