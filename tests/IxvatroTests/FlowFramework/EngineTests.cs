/*
 * Jobs of the editing engine: an editing session with undo and redo written back to the markup,
 * background re-validation, incremental reparse and merge, a root node put in its own file, script
 * templates expanded and applied across files, and a node's type changed with its references kept.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.CoreModel;
using Ixvatro.Flow.FlowFramework.CoreModel.Workflow;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.ComponentModel;
using Xunit;

namespace IxvatroTests.FlowFramework
{
    /// <summary>
    /// The collection makes xUnit run these tests one after another instead of in parallel. They
    /// change static settings such as AstEngine.AstValidator,
    /// VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems and
    /// SideEffectManager.SideEffectMode.
    /// </summary>
    [Collection("FlowFramework")]
    public class EngineTests
    {
        /// <summary>
        /// Copies a test data file into a new folder named by a GUID and returns the copy's path. A
        /// test can then edit the file, and write files beside it, without touching the test data
        /// or another test's files.
        /// </summary>
        private static string CopyToTemp(string fileName)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, fileName);
            File.Copy(FlowTestData.PathOf(fileName), path);
            return path;
        }

        /// <summary>
        /// Builds a manager for the one copied file with PhaseWorkflowConfiguration as the root
        /// type. It then stops the manager's background processing, so that parsing and the parser
        /// queue are left for the test to drive.
        /// </summary>
        private static BimlFileManager NewManager(string path)
        {
            var manager = new BimlFileManager(FlowTestData.Namespace, Path.GetDirectoryName(path), typeof(PhaseWorkflowConfiguration), null, new[] { path }, null, null);
            manager.TerminateBackgroundProcessing();
            return manager;
        }

        [Fact]
        public void EditingSessionWritesChangesToTheMarkupAndUndoesAndRedoesThem()
        {
            string path = CopyToTemp("Model.biml");
            var engine = new AstEngine();
            // No validator is passed, so this session runs without a validator.
            engine.Initialize(FlowTestData.Namespace, null, typeof(ProjectBaseItem), typeof(PhaseWorkflowConfiguration));
            try
            {
                engine.CreateNewBimlFileManager(null, new[] { path }, null, null);
                engine.BimlFileManager.TerminateBackgroundProcessing();
                var root = (PhaseWorkflowConfiguration)engine.RootItem;
                BimlFile file = engine.BimlFileManager.BimlFiles.Single();

                // A property set on the model shows up in the file's text at once, with no save in
                // between.
                root.PhaseWorkflows[0].Name = "Make";
                Assert.Contains("Name=\"Make\"", file.Text);

                // Undo puts back both the model value and the text, and leaves one entry on the
                // redo stack.
                engine.Undo();
                Assert.Equal("Build", root.PhaseWorkflows[0].Name);
                Assert.Contains("Name=\"Build\"", file.Text);
                Assert.Single(engine.RedoStackDescriptions);

                // Redo applies the rename again and empties the redo stack.
                engine.Redo();
                Assert.Equal("Make", root.PhaseWorkflows[0].Name);
                Assert.Empty(engine.RedoStackDescriptions);

                // The model holds two workflows, Build and Deploy. Removing the second one drops
                // its element from the text, and undo brings a Deploy workflow back at index 1 and
                // writes its element back as a self-closing tag.
                root.PhaseWorkflows.RemoveAt(1);
                Assert.DoesNotContain("Deploy", file.Text);
                engine.Undo();
                Assert.Equal("Deploy", root.PhaseWorkflows[1].Name);
                Assert.Contains("<PhaseWorkflow Name=\"Deploy\" />", file.Text);
            }
            finally
            {
                // The engine's validator and event handlers are removed even when an assert fails,
                // so they are not left attached when the next test runs.
                engine.RemoveValidatorAndEventHandlers();
            }
        }

        [Fact]
        public void BackgroundValidatorRunsOnlyAfterAChangeIsRecorded()
        {
            // Passes counts how many times this validator has run.
            var validator = new FixedFindingsValidator(new ValidationItem());
            var engine = new AstEngine();
            engine.Initialize(FlowTestData.Namespace, validator, typeof(ProjectBaseItem), typeof(PhaseWorkflowConfiguration));
            try
            {
                // With nothing changed, 1.5 seconds pass without a single validation run.
                Thread.Sleep(1500);
                Assert.Equal(0, validator.Passes);

                // Setting the last change's tick count to 10 ms ahead of now records a change. The
                // loop then waits at most 50 times 100 ms, which is 5 seconds, for the first run.
                engine.LastPropertyChangedEventTickCount = Environment.TickCount + 10;
                for (int wait = 0; wait < 50 && validator.Passes == 0; wait++)
                {
                    Thread.Sleep(100);
                }

                // Exactly one run follows the one recorded change.
                Assert.Equal(1, validator.Passes);
            }
            finally
            {
                engine.RemoveValidatorAndEventHandlers();
                // The validator is held in a static field, so it is cleared for the tests that
                // follow.
                AstEngine.AstValidator = null;
            }
        }

        [Fact]
        public void ReparsedFileIsQueuedAndMergedIntoTheLiveModelKeepingItsItems()
        {
            string path = CopyToTemp("Model.biml");
            BimlFileManager manager = NewManager(path);
            var root = (PhaseWorkflowConfiguration)manager.RootItem;
            PhaseWorkflow build = root.PhaseWorkflows[0];
            BimlFile file = manager.BimlFiles.Single();

            // Changing the text marks the file for a reparse and puts it on the parser queue. The
            // queue gives the file once and then null.
            file.Text = file.Text.Replace("<PhaseWorkflow Name=\"Deploy\" />", "<PhaseWorkflow Name=\"Deploy\" /><PhaseWorkflow Name=\"Test\" />");
            Assert.True(file.IsParsePending);
            Assert.Same(file, manager.GetBimlFileFromParserQueue());
            Assert.Null(manager.GetBimlFileFromParserQueue());

            // The file is parsed into a new root of its own, which is then merged into the live
            // root.
            var parsed = new PhaseWorkflowConfiguration(null);
            var unboundReferences = new UnboundReferences();
            // Parsing and merging run with read-only framework items open to writes. The flag is
            // static, so it is reset in finally whatever happens.
            VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = true;
            try
            {
                AstParser.ParseDocument(file, parsed, unboundReferences, manager.BackgroundLanguageSettings);
                parsed.BimlFile = file;
                BimlFileManager.MergeWithBinding(file, parsed, root, unboundReferences, manager.UnboundReferences);
            }
            finally
            {
                VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = false;
            }

            // The merge adds Test after Build and Deploy, keeps the original Build instance both
            // in place and as the default workflow, and leaves no reference unbound.
            Assert.Equal(new[] { "Build", "Deploy", "Test" }, root.PhaseWorkflows.Select(workflow => workflow.Name));
            Assert.Same(build, root.PhaseWorkflows[0]);
            Assert.Same(build, root.DefaultPhaseWorkflow);
            Assert.Equal(0, manager.UnboundReferences.Count);
        }

        [Fact]
        public void AFileThatFailsToParseLeavesConsistencySideEffectsOn()
        {
            string path = CopyToTemp("Model.biml");
            // The copy is overwritten with a root whose Key is none, which is not a GUID, so the
            // file cannot be parsed.
            File.WriteAllText(path, "<KeyedConfiguration Key=\"none\" xmlns=\"" + FlowTestData.Namespace + "\" />");

            // The manager is built with KeyedConfiguration as its root type.
            var manager = new BimlFileManager(FlowTestData.Namespace, Path.GetDirectoryName(path), typeof(KeyedConfiguration), null, new[] { path }, null, null);
            manager.TerminateBackgroundProcessing();

            Assert.False(manager.BimlFiles.Single().IsParseable);
            // After the failed parse, the static side effect mode is ConsistencySideEffects.
            Assert.Equal(AstSideEffectMode.ConsistencySideEffects, SideEffectManager.SideEffectMode);
        }

        /// <summary>
        /// Workflow configuration whose markup must give its key as a GUID.
        /// </summary>
        public class KeyedConfiguration : PhaseWorkflowConfiguration
        {
            public KeyedConfiguration(IFrameworkItem parentItem)
                : base(parentItem)
            {
            }

            /// <summary>
            /// Binds the markup's Key attribute to this Guid property, which is why the value none
            /// fails to parse.
            /// </summary>
            [AstXNameBinding("Key", PropertyRole.Definition, SchemaType.Attribute, false)]
            public Guid Key { get; set; }
        }

        [Fact]
        public void RootNodeIsPutInItsOwnFileNamedAfterIt()
        {
            string path = CopyToTemp("Model.biml");
            BimlFileManager manager = NewManager(path);
            var root = (PhaseWorkflowConfiguration)manager.RootItem;
            // Both new workflows are named Solo, to show how a second file is named when the first
            // name is already in use.
            PhaseWorkflow first = NewRootWorkflow(root, "Solo");
            PhaseWorkflow second = NewRootWorkflow(root, "Solo");

            // The first file is Solo.biml in a PhaseWorkflows folder beside the model file. The
            // second gets Solo.1.biml, because Solo.biml is already taken.
            BimlFile firstFile = manager.AddRootNodeBimlFile(first);
            BimlFile secondFile = manager.AddRootNodeBimlFile(second);

            string folder = Path.Combine(Path.GetDirectoryName(path), "PhaseWorkflows");
            Assert.Equal(Path.Combine(folder, "Solo.biml"), firstFile.FilePath);
            Assert.Equal(Path.Combine(folder, "Solo.1.biml"), secondFile.FilePath);
            // The file on disk holds the workflow's element, and the workflow now belongs to that
            // file.
            Assert.Contains("<PhaseWorkflow Name=\"Solo\"", File.ReadAllText(firstFile.FilePath));
            Assert.Same(firstFile, first.BimlFile);
            // The model keeps Build and Deploy from Model.biml and adds the two new workflows, 4
            // in all.
            Assert.Equal(4, root.PhaseWorkflows.Count);
        }

        /// <summary>
        /// Makes a workflow under root, binds it to the PhaseWorkflows property and emits its
        /// markup, all before adding it to root's workflows.
        /// </summary>
        private static PhaseWorkflow NewRootWorkflow(PhaseWorkflowConfiguration root, string name)
        {
            var workflow = new PhaseWorkflow(root) { Name = name };
            workflow.BoundXObject.PropertyName = "PhaseWorkflows";
            workflow.EmitAllXml(null);
            root.PhaseWorkflows.Add(workflow);
            return workflow;
        }

        [Fact]
        public void ScriptTemplateIsExpandedWithItsPropertiesInOrder()
        {
            var root = new PhaseWorkflowConfiguration(null);
            var target = new PhaseWorkflow(root) { Name = "Build" };
            var reporter = new ValidationReporter();
            // The template declares one string property, Greeting, and writes both Greeting and
            // the target node's name into the text.
            const string Script = "<#@ property name=\"Greeting\" type=\"string\" #>Hello <#= Greeting #> from <#= TargetNode.Name #>";

            // The trailing argument World supplies the Greeting property, so the text reads Hello
            // World from Build.
            string text = Transformer.CallBimlScriptWithContent(reporter, "Greeting.biml", Script, root, target, null, null, "World");
            // Without the property value, the call gives an empty string and reports one error
            // saying 1 property was expected and 0 were given.
            string withoutProperty = Transformer.CallBimlScriptWithContent(reporter, "Greeting.biml", Script, root, target, null, null);

            Assert.Equal("Hello World from Build", text);
            Assert.Equal(string.Empty, withoutProperty);
            Assert.Contains("expected 1 properties, but 0", reporter.Errors.Single().Message);
        }

        [Fact]
        public void TemplatesOfAllFilesAreRunAndMergedIntoTheModel()
        {
            // Both files are read from the test data folder without being copied.
            var modelFile = new BimlFile(XmlIRDocumentType.Source, FlowTestData.PathOf("Model.biml"));
            var scriptFile = new BimlFile(XmlIRDocumentType.Source, FlowTestData.PathOf("Generate.biml"));
            var root = new PhaseWorkflowConfiguration(null);
            var unboundReferences = new UnboundReferences();
            // The model file is parsed into root first, so the templates run against an existing
            // model.
            AstParser.ParseDocument(modelFile, root, unboundReferences, new LanguageSettings(FlowTestData.Namespace, typeof(PhaseWorkflowConfiguration)));
            var reporter = new ValidationReporter();

            VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = true;
            try
            {
                // All the files' templates are run with read-only items open to writes, and the
                // static flag is reset in finally.
                Transformer.ApplyAllTemplates(new[] { modelFile, scriptFile }, typeof(PhaseWorkflowConfiguration), root, null, null, reporter, FlowTestData.Namespace, unboundReferences, null, null);
            }
            finally
            {
                VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = false;
            }

            Assert.False(reporter.HasErrors, reporter.ToString());
            // The script file ends up in tier 1.
            Assert.Equal(1, scriptFile.Tier);
            // The two generated workflows come after the two parsed ones, and the last one is tied
            // to the script file that made it.
            Assert.Equal(new[] { "Build", "Deploy", "Generated0", "Generated1" }, root.PhaseWorkflows.Select(workflow => workflow.Name));
            Assert.Same(scriptFile, root.PhaseWorkflows[3].BimlFile);
        }

        [Fact]
        public void ChangedNodeTypeTakesTheNodesPlaceContentAndIncomingReferences()
        {
            var unboundReferences = new UnboundReferences();
            var bimlFile = new BimlFile(XmlIRDocumentType.Source, FlowTestData.PathOf("Model.biml"));
            var root = (PhaseWorkflowConfiguration)AstParser.Parse(bimlFile, bimlFile.Text, FlowTestData.Namespace, typeof(PhaseWorkflowConfiguration), unboundReferences, true, null, null);
            PhaseWorkflow deploy = root.PhaseWorkflows[1];
            // A step under Deploy, and a vector under Build whose SourcePhase is that step, give
            // Deploy's content a reference from outside Deploy. Deploy is also made the default
            // workflow.
            var step = new StepPhase(deploy) { Name = "Step" };
            deploy.Phases.Add(step);
            var vector = new IRFlowVector(root.PhaseWorkflows[0]);
            root.PhaseWorkflows[0].IRFlowVectors.Add(vector);
            vector.SourcePhase = step;
            root.DefaultPhaseWorkflow = deploy;

            IFrameworkItem changed = Transformer.ChangeNodeType(deploy, typeof(SpecialWorkflow), (BimlFileManager)null);

            // The new node takes Deploy's index and its symbol table entry, and becomes the step's
            // parent and the default workflow. The step itself is kept, so the vector's reference
            // and the name Deploy.Step still lead to it.
            Assert.IsType<SpecialWorkflow>(changed);
            Assert.Same(changed, root.PhaseWorkflows[1]);
            Assert.Same(changed, root.SymbolTable[typeof(PhaseWorkflow), "Deploy"]);
            Assert.Same(changed, step.ParentItem);
            Assert.Same(changed, root.DefaultPhaseWorkflow);
            Assert.Same(step, vector.SourcePhase);
            Assert.Same(step, root.SymbolTable[typeof(Phase), "Deploy.Step"]);
        }

        [Fact]
        public void MergedNodeOfAnotherTypeKeepsTheIncomingReferences()
        {
            var bimlFile = new BimlFile(XmlIRDocumentType.Source, FlowTestData.PathOf("Model.biml"));
            var root = (PhaseWorkflowConfiguration)AstParser.Parse(bimlFile, bimlFile.Text, FlowTestData.Namespace, typeof(PhaseWorkflowConfiguration), new UnboundReferences(), true, null, null);
            // The source root is tied to the same file as the live root.
            var source = new PhaseWorkflowConfiguration(null) { BimlFile = bimlFile };
            source.PhaseWorkflows.Add(new SpecialWorkflow(source) { Name = "Build" });
            source.PhaseWorkflows.Add(new PhaseWorkflow(source) { Name = "Deploy" });
            // In the source, Build is a SpecialWorkflow, and the source's default is the live
            // root's Build.
            source.DefaultPhaseWorkflow = root.PhaseWorkflows[0];

            root.MergeFrom(source, new UnboundReferences(), false);

            // After the merge, the live Build is a SpecialWorkflow, and the default workflow
            // points to that new node.
            Assert.IsType<SpecialWorkflow>(root.PhaseWorkflows[0]);
            Assert.Same(root.PhaseWorkflows[0], root.DefaultPhaseWorkflow);
        }
    }
}
