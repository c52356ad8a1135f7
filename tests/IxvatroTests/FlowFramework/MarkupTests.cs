/*
 * Jobs on markup and its findings: parsing markup into bound items, validating a file against an
 * XSD, reporting references that bind to nothing, printing findings, tier-filtered views of a
 * model, and dataflow analysis binding uses to definitions.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.CoreModel.Workflow;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Flow.FlowFramework.Dataflow.TupleGraphs;
using Ixvatro.Flow.FlowFramework.Dataflow.Tuples;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Graph;
using Xunit;
using ConsoleTracer = Ixvatro.Flow.FlowFramework.Utility.ConsoleTracer;
using Tuple = Ixvatro.Flow.FlowFramework.Dataflow.Tuple;

namespace IxvatroTests.FlowFramework
{
    /// <summary>
    /// xUnit never runs tests in the same named collection in parallel. WorkflowTests uses the same
    /// name, so these tests run one at a time alongside it. This matters for the Console.Out swap
    /// further down, because that writer is process-wide.
    /// </summary>
    [Collection("FlowFramework")]
    public class MarkupTests
    {
        /// <summary>
        /// A new schema set is built on each call from the Model.xsd copied beside the test
        /// assembly. Passing null as the namespace makes XmlSchemaSet take the target namespace
        /// declared inside the schema.
        /// </summary>
        private static XmlSchemaSet LoadSchema()
        {
            var schemaSet = new XmlSchemaSet();
            schemaSet.Add(null, FlowTestData.PathOf("Model.xsd"));
            return schemaSet;
        }

        /// <summary>
        /// Parses the whole file as a PhaseWorkflowConfiguration root in the tests' namespace. Any
        /// reference it cannot bind is collected into unboundReferences. ResolveAll then runs
        /// against the finished tree's symbol table. Whatever stays in unboundReferences afterwards
        /// is what the caller can inspect or report.
        /// </summary>
        private static PhaseWorkflowConfiguration Parse(string fileName, UnboundReferences unboundReferences)
        {
            var bimlFile = new BimlFile(XmlIRDocumentType.Source, FlowTestData.PathOf(fileName));
            var root = (PhaseWorkflowConfiguration)Transformer.ParseRoot(bimlFile, bimlFile.Text, FlowTestData.Namespace, typeof(PhaseWorkflowConfiguration), unboundReferences, true, null, null);
            unboundReferences.ResolveAll(root.SymbolTable);
            return root;
        }

        [Fact]
        public void ParsedMarkupBindsItemsToTheirElementsAndResolvesReferences()
        {
            var unboundReferences = new UnboundReferences();
            var root = Parse("Model.biml", unboundReferences);

            // Model.biml holds two workflows. Index 0 is the default (Build) and index 1 is
            // Deploy, so Deploy can be looked up in the symbol table by its type and name.
            PhaseWorkflow deploy = root.PhaseWorkflows[1];
            // A count of zero after ResolveAll means every reference in Model.biml found its
            // target.
            Assert.Equal(0, unboundReferences.Count);
            Assert.Same(root.PhaseWorkflows[0], root.DefaultPhaseWorkflow);
            Assert.Same(deploy, root.SymbolTable[typeof(PhaseWorkflow), "Deploy"]);
            // The parsed item keeps its bound XML element, so the source line of the Deploy
            // element (4) can be read back from the model.
            Assert.Equal(4, deploy.BoundXObject.LineNumber);
            // The root is the context here, so the least qualified name of the default workflow is
            // just its own name.
            Assert.Equal("Build", XmlEmitter.GetLeastQualifiedName(root.DefaultPhaseWorkflow, root));
        }

        [Fact]
        public void ValidatorAcceptsAValidFileAndReportsAnInvalidOneWithItsLine()
        {
            var schemaSet = LoadSchema();
            var valid = new ValidationReporter();
            var invalid = new ValidationReporter();

            BimlFileValidator.Validate(valid, new BimlFile(XmlIRDocumentType.Source, FlowTestData.PathOf("Model.biml")), schemaSet);
            // This overload takes the markup text directly, here read from disk, plus the names to
            // report it under, instead of a BimlFile.
            BimlFileValidator.Validate(invalid, "Invalid.biml", "Invalid.biml", File.ReadAllText(FlowTestData.PathOf("Invalid.biml")), schemaSet);

            Assert.False(valid.HasErrors);
            Assert.Contains(invalid.Errors, item => item.Line == 3 && item.FileName == "Invalid.biml");
        }

        [Fact]
        public void BadlyFormedMarkupIsReportedAtItsLine()
        {
            var reporter = new ValidationReporter();

            var document = BimlFileValidator.Validate(reporter, "Broken.biml", "Broken.biml", "<PhaseWorkflowConfiguration>\n  <PhaseWorkflows>\n</PhaseWorkflowConfiguration>", LoadSchema());

            Assert.Null(document);
            Assert.Equal(3, reporter.Errors.Single().Line);
        }

        [Fact]
        public void UnboundReferenceIsReportedOnTheReferringItem()
        {
            var unboundReferences = new UnboundReferences();
            // In Invalid.biml, DefaultPhaseWorkflow names a workflow 'Missing' that does not
            // exist. It is still unbound after ResolveAll inside Parse.
            var root = Parse("Invalid.biml", unboundReferences);
            var reporter = new ValidationReporter();

            // Each remaining unbound reference becomes one error. It names the referring item
            // (here the root) and its property, and quotes the name that failed to bind.
            UnboundReferencesValidator.Validate(reporter, unboundReferences);

            ValidationItem error = reporter.Errors.Single();
            Assert.Same(root, error.InvalidItem);
            Assert.Equal("DefaultPhaseWorkflow", error.PropertyName);
            Assert.Contains("'Missing'", error.Message);
        }

        [Fact]
        public void TracerPrintsEveryCollectedFinding()
        {
            var reporter = new ValidationReporter(new ConsoleTracer(), false);
            reporter.Report("a.biml", "a.biml", 2, 5, Severity.Error, null, "FirstProblem");
            // This overload formats its message, so "Second{0}" with "Problem" is traced as
            // "SecondProblem".
            reporter.Report(Severity.Warning, "Second{0}", "Problem");
            TextWriter original = Console.Out;
            var output = new StringWriter();
            // Both findings were reported before the redirect and still appear in the captured
            // text. So TraceAll prints the whole collection, not only findings that arrive after
            // the swap.
            Console.SetOut(output);
            try
            {
                reporter.TraceAll();
            }
            finally
            {
                // Restoring in finally keeps a throwing TraceAll from leaving Console.Out pointed
                // at the StringWriter for later tests.
                Console.SetOut(original);
            }

            Assert.True(reporter.HasErrors && reporter.HasWarnings);
            Assert.Contains("FirstProblem", output.ToString());
            Assert.Contains("SecondProblem", output.ToString());
        }

        [Fact]
        public void TierFilteredViewShowsOnlyItemsOfLowerTierFiles()
        {
            var root = new PhaseWorkflowConfiguration(null);
            // Both files have no path and supply their markup through StaticText. Only the second
            // starts with a template directive that gives it tier 2.
            var plainFile = new BimlFile(XmlIRDocumentType.Source, null, true, false) { StaticText = "<Biml />" };
            var scriptFile = new BimlFile(XmlIRDocumentType.Source, null, true, false) { StaticText = "<#@ template tier=\"2\" #><Biml />" };
            root.PhaseWorkflows.Add(new PhaseWorkflow(root) { Name = "Plain", BimlFile = plainFile });
            root.PhaseWorkflows.Add(new PhaseWorkflow(root) { Name = "Scripted", BimlFile = scriptFile });

            // The view wraps the root and does not hold a copy. Changing Tier later changes what
            // it exposes, as the assertion after setting Tier to 3 shows.
            var view = new TierFilteredPhaseWorkflowConfiguration(root) { Tier = 1 };

            // At tier 1 the workflow from the tier-2 file is hidden from both the workflow list
            // and the symbol table. Raising Tier to 3 makes both workflows visible again.
            Assert.Equal(new[] { "Plain" }, view.PhaseWorkflows.Select(workflow => workflow.Name));
            Assert.Equal(new[] { "Plain" }, view.SymbolTable.Select(item => item.ScopedName));
            view.Tier = 3;
            Assert.Equal(2, view.SymbolTable.Count());
        }

        [Fact]
        public void DataflowBindsEachUseToTheNearestEarlierDefinition()
        {
            // Bindings are kept up to date by the sequence itself on Add and Remove; no explicit
            // analysis call is made.
            var sequence = new TupleSequence();
            var first = new Tuple(Opcode.AssignNew, null);
            first.LeftHandSide.Add(new Definition(new Identifier("x")));
            var second = new Tuple(Opcode.AssignReplace, null);
            second.LeftHandSide.Add(new Definition(new Identifier("x")));
            var reader = new Tuple(Opcode.StoreIntoDestination, null);
            var use = new Use(new Identifier("x"));
            reader.RightHandSide.Add(use);

            sequence.Add(first);
            sequence.Add(second);
            sequence.Add(reader);
            // Both first and second define x before reader. The use binds to the nearest one,
            // second.
            Assert.Same(second.LeftHandSide[0], use.Definition);

            sequence.Remove(second);
            // Removing second rebinds the use to first. Once no definition of x is left,
            // Definition becomes null instead of keeping a stale one.
            Assert.Same(first.LeftHandSide[0], use.Definition);
            sequence.Remove(first);
            Assert.Null(use.Definition);
        }

        [Fact]
        public void DataflowBindsAUseToTheDefinitionInTheBlockBeforeAndTheSliceHoldsBoth()
        {
            var defining = new ItemGraph();
            var reading = new ItemGraph();
            var model = new ItemGraph();
            // The model edge defining→reading gives the flattened graph an order. Each tuple is
            // tagged with the item it belongs to, and the slice later reports nodes by that item.
            model.AddEdge(defining, reading);
            var define = new Tuple(Opcode.AssignNew, defining);
            define.LeftHandSide.Add(new Definition(new Identifier("x")));
            var read = new Tuple(Opcode.AssignNew, reading);
            var use = new Use(new Identifier("x"));
            read.RightHandSide.Add(use);
            read.LeftHandSide.Add(new Definition(new Identifier("y")) { IsExternal = true });

            var blocks = new TupleDataflowGraph(new FlattenedDataflowGraph(model));
            // One basic block per tuple, linked by an edge, so the use of x must find its
            // definition in the preceding block.
            blocks.AddEdge(new BasicBlock<TupleSequence> { new TupleSequence { define } }, new BasicBlock<TupleSequence> { new TupleSequence { read } });
            Assert.Same(define.LeftHandSide[0], use.Definition);

            // The slice targets y, which read defines as external. Read uses x, so define's block
            // is pulled in as well. Both nodes are listed reading first, and the defining node is
            // the one reading is immediately dominated by.
            var slice = new DataflowSlice(blocks);
            slice.TargetIdentifierNames.Add("y");
            Assert.Equal(new IDataflowItem[] { reading, defining }, slice.Nodes.Select(node => node.Item));
            Assert.Same(slice.FindNode(defining), slice.FindNode(reading).ImmediatelyDominatedBy);
        }

        [Fact]
        public void DataflowKeepsTheLastDefinitionForTheNextBlockWhenAnEarlierTupleGainsAUse()
        {
            var defining = new ItemGraph();
            var reading = new ItemGraph();
            var model = new ItemGraph();
            model.AddEdge(defining, reading);
            var first = new Tuple(Opcode.AssignNew, defining);
            first.LeftHandSide.Add(new Definition(new Identifier("x")));
            var middle = new Tuple(Opcode.StoreIntoDestination, defining);
            var last = new Tuple(Opcode.AssignReplace, defining);
            last.LeftHandSide.Add(new Definition(new Identifier("x")));
            var read = new Tuple(Opcode.StoreIntoDestination, reading);
            var use = new Use(new Identifier("x"));
            read.RightHandSide.Add(use);

            var blocks = new TupleDataflowGraph(new FlattenedDataflowGraph(model));
            // Within the first block x is defined by first and again by last. So read's use in the
            // following block binds to last, the definition that leaves the block.
            blocks.AddEdge(new BasicBlock<TupleSequence> { new TupleSequence { first, middle, last } }, new BasicBlock<TupleSequence> { new TupleSequence { read } });
            Assert.Same(last.LeftHandSide[0], use.Definition);

            var middleUse = new Use(new Identifier("x"));
            middle.RightHandSide.Add(middleUse);
            // A use added later to middle binds to first, the nearest earlier definition inside
            // the block. Read's use stays on last, because the definition of x leaving the block
            // has not changed.
            Assert.Same(first.LeftHandSide[0], middleUse.Definition);
            Assert.Same(last.LeftHandSide[0], use.Definition);
        }

        [Fact]
        public void SliceKeepsATupleWhileOneOfItsTwoTargetedDefinitionsRemains()
        {
            var defining = new ItemGraph();
            var reading = new ItemGraph();
            var model = new ItemGraph();
            model.AddEdge(defining, reading);
            var define = new Tuple(Opcode.AssignNew, defining);
            define.LeftHandSide.Add(new Definition(new Identifier("x")));
            var read = new Tuple(Opcode.AssignNew, reading);
            read.RightHandSide.Add(new Use(new Identifier("x")));
            read.LeftHandSide.Add(new Definition(new Identifier("y")) { IsExternal = true });
            // Read defines two external targets, y and z.
            read.LeftHandSide.Add(new Definition(new Identifier("z")) { IsExternal = true });

            var blocks = new TupleDataflowGraph(new FlattenedDataflowGraph(model));
            blocks.AddEdge(new BasicBlock<TupleSequence> { new TupleSequence { define } }, new BasicBlock<TupleSequence> { new TupleSequence { read } });
            var slice = new DataflowSlice(blocks);
            slice.TargetIdentifierNames.Add("y");
            slice.TargetIdentifierNames.Add("z");
            // Removing z leaves y targeted. Read still defines a target, so both nodes stay,
            // joined by the single edge between them.
            slice.TargetIdentifierNames.Remove("z");

            Assert.Equal(new IDataflowItem[] { reading, defining }, slice.Nodes.Select(node => node.Item));
            Assert.Single(slice.Edges);
        }
    }
}
