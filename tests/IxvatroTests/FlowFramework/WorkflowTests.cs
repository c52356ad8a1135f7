/*
 * Jobs of the workflow kernel: a compile job run through a named workflow, expected findings
 * compared with what a run reports, phase plug-ins resolved by name, predecessor IRs merged, and
 * the transformer phase applying a script to the parsed model.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Compare;
using Ixvatro.Flow.FlowFramework.CoreModel.Workflow;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Phases;
using Ixvatro.Flow.FlowFramework.Validation;
using Xunit;

namespace IxvatroTests.FlowFramework
{
    /// <summary>
    /// Same collection name as MarkupTests, so tests from the two classes never run in parallel
    /// with each other.
    /// </summary>
    [Collection("FlowFramework")]
    public class WorkflowTests
    {
        private static RunnableContext NewContext()
        {
            // Each test gets a fresh reporter, so HasErrors and Errors reflect only that test's
            // run.
            return new RunnableContext(new ValidationReporter());
        }

        [Fact]
        public void RunnerCompilesSourcesThroughTheNamedWorkflowAndReportsMissingFiles()
        {
            var context = NewContext();
            // The runner is given the schema, the workflow definitions and the name of the
            // workflow to run, here "Compile".
            var runner = new Runner(FlowTestData.PathOf("Model.xsd"), FlowTestData.PathOf("Workflows.xml"), "Compile");

            // Absent.biml does not exist. The run still returns the model parsed from Model.biml
            // and reports the missing file as an error naming it.
            var ir = (AstIR)runner.Run(context, new[] { FlowTestData.PathOf("Model.biml"), FlowTestData.PathOf("Absent.biml") }, null);

            var root = (PhaseWorkflowConfiguration)ir.RootItem;
            Assert.Equal(new[] { "Build", "Deploy" }, root.PhaseWorkflows.Select(workflow => workflow.Name));
            Assert.Same(root.PhaseWorkflows[0], root.DefaultPhaseWorkflow);
            Assert.Contains(context.ValidationReporter.Errors, item => item.Message.Contains("Absent.biml"));
        }

        [Fact]
        public void ComparerFindsEachExpectedFindingOfARun()
        {
            var comparer = new ValidationItemComparer();
            // The one expected finding is an error whose message matches "Missing".
            var expected = new List<ValidationItemRegexTemplate> { new ValidationItemRegexTemplate { MessagePattern = "Missing", Severity = Severity.Error } };

            var matched = comparer.CheckFiles(FlowTestData.PathOf("Model.xsd"), FlowTestData.PathOf("Workflows.xml"), "Compile", new[] { FlowTestData.PathOf("Invalid.biml") }, null, expected);
            // Invalid.biml yields the unbound 'Missing' error, so it matches with no differences.
            // Model.biml yields no such error, so the expected finding is left unmatched and shows
            // up as a difference.
            var unmatched = comparer.CheckFiles(FlowTestData.PathOf("Model.xsd"), FlowTestData.PathOf("Workflows.xml"), "Compile", new[] { FlowTestData.PathOf("Model.biml") }, null, expected);

            Assert.Empty(matched.Differences);
            Assert.NotEmpty(unmatched.Differences);
        }

        [Fact]
        public void PluginLoaderBuildsAPhaseByFriendlyNameAndReportsAnUnknownName()
        {
            var context = NewContext();
            var loader = new PhasePluginLoader(context);
            // The keys match the parameter names of ParseMarkupPhase's constructor.
            var parameters = new Dictionary<string, object> { { "workflowUniqueName", "W" }, { "runnableContext", context } };

            // The name is looked up against PhaseFriendlyName, not the class name.
            Assert.IsType<ParseMarkupPhase>(loader.RetrievePhase("ParseMarkupPhase", parameters));
            Assert.False(context.ValidationReporter.HasErrors);
            // An unknown name gives null and an error on the reporter instead of an exception.
            Assert.Null(loader.RetrievePhase("NoSuchPhase", parameters));
            Assert.True(context.ValidationReporter.HasErrors);
        }

        [Fact]
        public void PhaseMergesThePredecessorIRsBeforeItRuns()
        {
            var phase = new ParseMarkupPhase("W", NewContext());
            var first = new XmlIR(null);
            first.AddXml(FlowTestData.PathOf("Model.biml"), XmlIRDocumentType.Source, true);
            var second = new XmlIR(null);
            second.AddXml(new BimlFile(XmlIRDocumentType.Source, null, true, false) { StaticText = "<PhaseWorkflowConfiguration><PhaseWorkflows><PhaseWorkflow Name=\"Extra\" /></PhaseWorkflows></PhaseWorkflowConfiguration>" });

            // The base Execute receives a collection of two IRs. ParseMarkupPhase's override casts
            // its input to a single XmlIR, so both IRs are merged first. The file order in the
            // merged IR decides the order Build, Deploy, Extra.
            var ir = (AstIR)phase.Execute(new Collection<IIR> { first, second });

            Assert.Equal(new[] { "Build", "Deploy", "Extra" }, ((PhaseWorkflowConfiguration)ir.RootItem).PhaseWorkflows.Select(workflow => workflow.Name));
        }

        [Fact]
        public void TransformWorkflowRunsTheTransformerPhaseScriptsOnEachTarget()
        {
            var context = NewContext();
            var loader = new PhaseWorkflowLoader(FlowTestData.PathOf("Workflows.xml"), context);
            var input = new XmlIR(null);
            input.AddXml(FlowTestData.PathOf("Model.biml"), XmlIRDocumentType.Source, true);

            // Single requires the Transform workflow graph to produce exactly one output IR.
            var ir = (AstIR)loader.PhaseWorkflowsByName["Transform"].ExecutePhaseWorkflowGraph(input).Single();

            Assert.Equal("Compile", loader.DefaultWorkflowName);
            Assert.IsType<FrameworkTransformerPhase>(loader.PhaseWorkflowsByName["Transform"].Phases.Last().Value);
            // The transformer script renames the parsed workflows, Build to BuildStep and Deploy
            // to DeployStep.
            Assert.Equal(new[] { "BuildStep", "DeployStep" }, ((PhaseWorkflowConfiguration)ir.RootItem).PhaseWorkflows.Select(workflow => workflow.Name));
            // The reporter's text is passed as the failure message, so any unexpected findings
            // show up in the test output.
            Assert.False(context.ValidationReporter.HasErrors, context.ValidationReporter.ToString());
        }
    }
}
