/*
 * Applies transformation scripts to the abstract syntax tree handed over by the previous phase and
 * returns the same tree, now modified. The constructors find a settings document in an embedded
 * resource or a file and parse it into a list of scripts, each naming a target type. Execute can
 * first reload those settings from compiler settings. ApplyTemplates then walks the scripts and
 * calls ApplyTemplate for the root item or for each matching symbol-table item.
 * GetTemplatingResults compiles each script once and caches it, so one compiled template and its
 * host serve every target item. Execute must store the tree before ApplyTemplate runs, because
 * merging uses that tree's unbound references.
 */
using System;
using System.Globalization;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Xml.Schema;
using Ixvatro.Flow.FlowFramework.CoreModel.Framework;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Lowering;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.TextTemplating.Engine;
using Ixvatro.Utility.TextTemplating.Hosts;


namespace Ixvatro.Flow.FlowFramework.Phases
{
    /// <summary>
    /// The attribute registers the phase under the same text that the Name property returns.
    /// </summary>
    [PhaseFriendlyName("FrameworkTransformerPhase")]
    public class FrameworkTransformerPhase : BasicPhase
    {
        /// <summary>
        /// The XML namespace that ParseFrameworkSettings hands to the parser when it reads the
        /// settings document.
        /// </summary>
        private const string FrameworkSettingsConfigurationNamespace =
            "http://schemas.ixvatro.com/FlowModel.xsd";

        /// <summary>
        /// Holds the assembly the settings were read from. It also serves as the default assembly
        /// in GetTemplateText for scripts that give a resource path but no assembly. It stays null
        /// when the settings came from a file.
        /// </summary>
        private Assembly _frameworkSettingsResourceAssembly;
        /// <summary>
        /// Set by the constructors and replaced by InitializeFrameworkSettings when Execute applies
        /// a command-line override; ApplyTemplates reads its script list.
        /// </summary>
        private FrameworkSettings _frameworkSettingsConfiguration;

        /// <summary>
        /// Passed to the transformer on every merge; the command-line constructor always sets it to
        /// false.
        /// </summary>
        private readonly bool _forceDisableIncrementalChangeTracking;

        /// <summary>
        /// Assigned only in Execute; ApplyTemplate reads its UnboundReferences, so ApplyTemplate
        /// must not run before Execute.
        /// </summary>
        private AstIR _astIR;

        private readonly string _defaultXmlNamespace;
        private readonly Assembly _languageAssembly;
        /// <summary>
        /// Caches compiled templates per script, so each script is compiled at most once for the
        /// life of this phase instance.
        /// </summary>
        private readonly Dictionary<TransformerBimlScript, TemplatingResults> _results;
        /// <summary>
        /// Stays null when the language assembly could not be loaded, because the type is only
        /// looked up when the assembly was found.
        /// </summary>
        private readonly Type _rootItemType;
        /// <summary>
        /// Null when the constructor received the literal text "null" instead of a list.
        /// </summary>
        private readonly IEnumerable<string> _standardAssemblyReferences;
        private readonly IEnumerable<string> _standardImports;
        /// <summary>
        /// Only the command-line constructor sets this; every other constructor leaves it false, so
        /// Execute never reads overrides for them.
        /// </summary>
        private readonly bool _enableCommandLineOverride;

        public FrameworkTransformerPhase(string workflowUniqueName,
            RunnableContext runnableContext,
            string defaultXmlNamespace,
            string languageAssemblyName,
            string rootItemTypeName,
            bool enableCommandLineOverride,
            string frameworkSettingsResourceAssembly,
            string frameworkSettingsPath,
            string standardAssemblyReferences,
            string standardImports)
            : this(workflowUniqueName, runnableContext, defaultXmlNamespace,
            languageAssemblyName, rootItemTypeName, standardAssemblyReferences,
            standardImports)
        {
            _enableCommandLineOverride = enableCommandLineOverride;
            _forceDisableIncrementalChangeTracking = false;
            // When used in conjunction with command line parameterization, the phase does not validate
            // the existence of the frameworkSettings paths in order to defer binding
            InitializeFrameworkSettings(frameworkSettingsResourceAssembly, frameworkSettingsPath, false);
        }

        /// <summary>
        /// Constructor to be used when the transformer phase is used
        /// without the pipeline command line support, with the settings
        /// loaded from a resource assembly.
        /// </summary>
        public FrameworkTransformerPhase(string workflowUniqueName,
            RunnableContext runnableContext,
            string defaultXmlNamespace,
            string languageAssemblyName,
            string rootItemTypeName,
            string frameworkSettingsResourceAssembly,
            string frameworkSettingsResourcePath,
            string standardAssemblyReferences,
            string standardImports,
            bool forceDisableIncrementalChangeTracking)
            :this(workflowUniqueName, runnableContext, defaultXmlNamespace,
                languageAssemblyName, rootItemTypeName, standardAssemblyReferences,
                standardImports)
        {
            // Kept in the field so GetTemplateText can fall back to this assembly for scripts that
            // give only a resource path.
            _frameworkSettingsResourceAssembly = PathResolver.GetAssembly(WorkflowUniqueName,
                Assembly.GetExecutingAssembly(), frameworkSettingsResourceAssembly,
                RunnableContext.ValidationReporter, testPaths: false);

            // Unlike the command-line path, failures to find the assembly or the resource go
            // straight to the validation reporter.
            string frameworkSettingsText = PathResolver.GetResourceText(WorkflowUniqueName,
                _frameworkSettingsResourceAssembly, frameworkSettingsResourcePath,
                RunnableContext.ValidationReporter);

            _frameworkSettingsConfiguration = ParseFrameworkSettings(frameworkSettingsText);

            _forceDisableIncrementalChangeTracking = forceDisableIncrementalChangeTracking;

        }

        /// <summary>
        /// Constructor to be used when the transformer phase is used
        /// without the pipeline command line support, with the settings
        /// loaded from a file.
        /// </summary>
        public FrameworkTransformerPhase(string workflowUniqueName,
            RunnableContext runnableContext,
            string defaultXmlNamespace,
            string languageAssemblyName,
            string rootItemTypeName,
            string frameworkSettingsFilePath,
            string standardAssemblyReferences,
            string standardImports,
            bool forceDisableIncrementalChangeTracking)
            :this(workflowUniqueName, runnableContext, defaultXmlNamespace,
                languageAssemblyName, rootItemTypeName, standardAssemblyReferences,
                standardImports)
            {

            // _frameworkSettingsResourceAssembly is never set here, so any script that gives a
            // resource path without its own assembly is reported as an error in GetTemplateText.
            string frameworkSettingsText = PathResolver.GetAmbiguousFilePathText(WorkflowUniqueName,
                null, Assembly.GetExecutingAssembly(), frameworkSettingsFilePath,
                RunnableContext.ValidationReporter);

            _frameworkSettingsConfiguration = ParseFrameworkSettings(frameworkSettingsText);

            _forceDisableIncrementalChangeTracking = forceDisableIncrementalChangeTracking;
        }

        /// <summary>
        /// Constructor to be used when the transformer phase is used
        /// without the pipeline command line support, with the settings
        /// loaded from a resource assembly.
        /// </summary>
        public FrameworkTransformerPhase(string workflowUniqueName,
            RunnableContext runnableContext,
            string defaultXmlNamespace,
            string languageAssemblyName,
            string rootItemTypeName,
            string frameworkSettingsResourceAssembly,
            string frameworkSettingsResourcePath,
            string standardAssemblyReferences,
            string standardImports)
            : this(workflowUniqueName, runnableContext, defaultXmlNamespace,
            languageAssemblyName, rootItemTypeName, frameworkSettingsResourceAssembly,
            frameworkSettingsResourcePath, standardAssemblyReferences,
            standardImports, false)
        { }

        /// <summary>
        /// Constructor to be used when the transformer phase is used
        /// without the pipeline command line support, with the settings
        /// loaded from a file.
        /// </summary>
        public FrameworkTransformerPhase(string workflowUniqueName,
            RunnableContext runnableContext,
            string defaultXmlNamespace,
            string languageAssemblyName,
            string rootItemTypeName,
            string frameworkSettingsFilePath,
            string standardAssemblyReferences,
            string standardImports)
            : this(workflowUniqueName, runnableContext, defaultXmlNamespace,
            languageAssemblyName, rootItemTypeName, frameworkSettingsFilePath,
            standardAssemblyReferences, standardImports, false)
        { }

        /// <summary>
        /// Shared setup for all public constructors. Settings are loaded afterwards by the calling
        /// constructor, because each one reads them from a different source.
        /// </summary>
        private FrameworkTransformerPhase(string workflowUniqueName,
            RunnableContext runnableContext,
            string defaultXmlNamespace,
            string languageAssemblyName,
            string rootItemTypeName,
            string standardAssemblyReferences,
            string standardImports)
            : base(workflowUniqueName, runnableContext)
        {
            // Passed to every merge as the namespace for the expanded template text.
            _defaultXmlNamespace = defaultXmlNamespace;

            // Created empty here; GetTemplatingResults fills it lazily.
            _results = new Dictionary<TransformerBimlScript, TemplatingResults>();

            // The language assembly is later used to resolve each script's TargetTypeName, both in
            // ApplyTemplates and when building the template host.
            _languageAssembly = PathResolver.GetAssembly(WorkflowUniqueName,
                Assembly.GetExecutingAssembly(), languageAssemblyName,
                RunnableContext.ValidationReporter, false);

            if(_languageAssembly != null)
            _rootItemType = PathResolver.LoadType(WorkflowUniqueName,
                _languageAssembly, rootItemTypeName,
                RunnableContext.ValidationReporter);

            // Example: "a.dll;;b.dll" yields two entries because empty pieces are dropped; the
            // literal "null" leaves the field null, and GetTemplatingResults then skips it.
            if (standardAssemblyReferences != "null")
                _standardAssemblyReferences = standardAssemblyReferences.Split(new[] { ';' },
                                                                               StringSplitOptions.RemoveEmptyEntries);

            // Same convention as the assembly references: semicolon-separated, empty entries
            // dropped, literal "null" meaning none.
            if (standardImports != "null")
                _standardImports = standardImports.Split(new[] { ';' },
                                                         StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Loads settings with the resource tried first and the file path as a fallback. When
        /// required is false, the reporter is null, so missing assemblies or files are silent; the
        /// command-line constructor relies on this to defer binding.
        /// </summary>
        private void InitializeFrameworkSettings(string resourceAssembly, string templateSettingsPath, bool required)
        {
            // This reporter only affects the assembly lookup; the resource and file lookups below
            // always pass null and stay silent.
            ValidationReporter reporter = required ? RunnableContext.ValidationReporter : null;

            // An empty assembly argument keeps whatever assembly is already in the field, so an
            // override that gives only a path still searches the assembly loaded earlier.
            if (!resourceAssembly.IsNullOrWhiteSpace())
            {
                _frameworkSettingsResourceAssembly = PathResolver.GetAssembly(WorkflowUniqueName,
                    Assembly.GetExecutingAssembly(), resourceAssembly, reporter, false);
            }

            string templateSettingsText = null;

            // With no path, the text stays null and is still handed to ParseFrameworkSettings
            // below.
            if (!templateSettingsPath.IsNullOrWhiteSpace())
            {
                if (_frameworkSettingsResourceAssembly != null)
                {
                    // No reporter is passed, so a missing resource is not an error yet; the file
                    // lookup below gets its chance.
                    templateSettingsText = PathResolver.GetResourceText(
                        WorkflowUniqueName, _frameworkSettingsResourceAssembly,
                        templateSettingsPath, null);
                }

                // Falls back to treating the same path as a file when there is no assembly or the
                // resource was missing or blank.
                if (templateSettingsText.IsNullOrWhiteSpace())
                {
                    templateSettingsText = PathResolver.GetAmbiguousFilePathText(
                        WorkflowUniqueName, null, Assembly.GetExecutingAssembly(),
                        templateSettingsPath, null);
                }
            }

            // Only Execute calls this with required set to true, so only a command-line override
            // that cannot be loaded produces an error.
            if (required && templateSettingsText.IsNullOrWhiteSpace())
            {
                RunnableContext.ValidationReporter.Report(WorkflowUniqueName, Severity.Error,
                    "Could not load Transformation Script Settings:{3}" +
                    "TransformationScriptSettingsPath:{0}{1}" +
                    "TransformationScriptResourceAssembly:{2}",
                    templateSettingsPath, Environment.NewLine,
                    resourceAssembly, Environment.NewLine);
            }

            // Replaces any settings loaded by the constructor, so a successful override discards
            // the earlier script list completely.
            _frameworkSettingsConfiguration = ParseFrameworkSettings(templateSettingsText);
        }

        #region Properties

        /// <summary>
        /// Execute casts its input to this type, so the pipeline must supply an AstIR.
        /// </summary>
        public override Type InputIRType
        {
            get { return typeof(AstIR); }
        }

        public override string Name
        {
            get { return "FrameworkTransformerPhase"; }
        }


        #endregion

        /// <summary>
        /// Compiles the script, or takes it from the cache, then either reports compile errors or
        /// runs it against one target item. The expanded text is then merged into the model with
        /// the merge mode and head-of-collection choice that the template itself set on its host.
        /// </summary>
        public void ApplyTemplate(BimlFile bimlFile, IRootItem rootItem,
                                  IDictionary<string, object> compilerSettings,
                                  IFrameworkItem frameworkItem, TransformerBimlScript transformerBimlScript)
        {
            // ApplyTemplates always passes a null file, so its calls compile with a null reporter.
            // The reporter is captured only on the first compile of each script.
            TemplatingResults templatingResults = GetTemplatingResults(transformerBimlScript,
                compilerSettings, bimlFile == null ? null : bimlFile.TemplateExpansionValidationReporter);

            // Check for errors. If some then print out.
            if (templatingResults.Errors.HasErrors)
            {
                // Because failed results are cached too, these errors are reported again on each
                // call. For example, a script matching three items reports its errors three times.
                foreach (CompilerError error in templatingResults.Errors)
                {
                    RunnableContext.ValidationReporter.Report(new ValidationItem(error));
                }
            }
            else
            {
                // One host is shared by every run of this script, so the root and target must be
                // set immediately before each Run.
                var templateHost = (LoweringTemplateHost)templatingResults.CompiledTemplate.Host;
                templateHost.RootItem = rootItem;
                templateHost.TargetItem = frameworkItem;

                string expandedText = templatingResults.CompiledTemplate.Run();
                    
                // Now apply the template on the current item.
                Engine.Transformer.ApplyTemplate(bimlFile, expandedText, templateHost.TemplateSettings.MergeMode,
                    templateHost.TemplateSettings.AddToHeadOfCollections, rootItem, frameworkItem, _defaultXmlNamespace, _rootItemType,
                    _forceDisableIncrementalChangeTracking, _astIR.UnboundReferences, null);
            }
        }

        /// <summary>
        /// Processes scripts in settings order. Each script sees the model as changed by the
        /// scripts before it, because each merge is applied before the next script runs.
        /// </summary>
        public void ApplyTemplates(IRootItem rootItem, IDictionary<string, object> compilerSettings)
        {
            foreach (TransformerBimlScript transformerBimlScript in _frameworkSettingsConfiguration.TransformerBimlScripts)
            {
                try
                {
                    // Assembly.GetType returns null for a name it cannot find, so a script with an
                    // unknown target type is skipped without any report.
                    Type targetType = _languageAssembly.GetType(transformerBimlScript.TargetTypeName);
                    if (targetType != null)
                    {
                        // Do the root item first.
                        if (_rootItemType == targetType)
                        {
                            //    The current item needs templating so we get the templating results.
                            ApplyTemplate(null, rootItem, compilerSettings, rootItem, transformerBimlScript);
                        }
                        else
                        {
                            // Copies the symbol table first, so the loop walks a fixed list even
                            // if merging a template adds items to the model.
                            var items =
                                new List<IReferenceableItem>(((ISymbolTableProvider)rootItem).SymbolTable);

                            foreach (var item in items)
                            {
                                Type itemType = item.GetType();
                                // Example: with RequiresExactTypeMatch false and a base type as
                                // the target, every derived item matches as well. With it true,
                                // only items whose runtime type is exactly the target match.
                                if (targetType == itemType ||
                                    (!transformerBimlScript.RequiresExactTypeMatch && targetType.IsAssignableFrom(itemType)))
                                {
                                    ApplyTemplate(null, rootItem, compilerSettings, item, transformerBimlScript);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex) // Include runtime exceptions in line numbers
                {

                    // Frame 0 is the innermost frame of the thrown exception. Its file line and
                    // column are zero when no debug symbols are available.
                    StackTrace stack_trace = new StackTrace(ex, true);
                    StackFrame stack_frame0 = stack_trace.GetFrame(0);
                    int line_number = stack_frame0.GetFileLineNumber();
                    int column = stack_frame0.GetFileColumnNumber();

                    // Reports the error against the script, with the stack trace adjusted to the
                    // template, before rethrowing.
                    RunnableContext.ValidationReporter.Report(transformerBimlScript.ToString(), transformerBimlScript.ToString(), line_number, column, Severity.Error, ex, ex.Message, string.Format(CultureInfo.InvariantCulture,
                            "Template {0} threw an exception: {1}\r\n{2}", transformerBimlScript, ex.Message, DefaultTemplateHost.GetTemplateAdjustedStackTrace(ex)));
                    // Rethrowing ends the loop, so any scripts after the failing one are not
                    // applied.
                    throw;
                }

            }
        }

        /// <summary>
        /// Stores the tree and may reload settings. It then applies all scripts while read-only
        /// framework items are temporarily writable, and returns the same tree instance.
        /// </summary>
        public override IIR Execute(IIR predecessorIR)
        {
            _astIR = (AstIR)predecessorIR;
            if (_enableCommandLineOverride)
            {
                object configuration, assembly;
                // TryGetValue leaves the out value null when a key is absent, and the as casts
                // below turn non-string values into null too.
                _astIR.CompilerSettings.TryGetValue("TransformationScriptSettings", out configuration);
                _astIR.CompilerSettings.TryGetValue("TransformationScriptResourceAssembly", out assembly);
                var configurationString = configuration as string;
                var assemblyString = assembly as string;
                // Either value triggers a reload with required set to true. If only the assembly
                // is given, the path is empty, no text loads, and an error is reported.
                if (!configurationString.IsNullOrWhiteSpace() || !assemblyString.IsNullOrWhiteSpace())
                    InitializeFrameworkSettings(assembly == null ? null : assembly.ToString(),
                        configuration == null ? null : configuration.ToString(), true);
            }

            // This is a static setting, so it is saved here and restored after the run.
            bool prevOverride = VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems;
            // Merged template output may need to change items that are otherwise read-only.
            VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = true;

            try
            {
                ApplyTemplates(_astIR.RootItem, _astIR.CompilerSettings);
            }
            finally
            {
                VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = prevOverride;
            }

            return _astIR;
        }

        /// <summary>
        /// Uses the same precedence as GetTemplateText, resource path before file path, so the path
        /// given to the compiler describes the text that was actually loaded.
        /// </summary>
        private static string GetTemplatePath(TransformerBimlScript transformerBimlScript)
        {
            if (!transformerBimlScript.TransformerBimlScriptResourcePath.IsNullOrWhiteSpace())
            {
                return transformerBimlScript.TransformerBimlScriptResourcePath;
            }

            if (!transformerBimlScript.TransformerBimlScriptFilePath.IsNullOrWhiteSpace())
            {
                return transformerBimlScript.TransformerBimlScriptFilePath;
            }
            return null;
        }

        /// <summary>
        /// Picks the source in this order: the script's own resource assembly, then the settings
        /// resource assembly for a bare resource path, then a file path. It returns null when none
        /// applies or the resource assembly is missing.
        /// </summary>
        private string GetTemplateText(TransformerBimlScript transformerBimlScript)
        {
            if (!transformerBimlScript.TransformerBimlScriptResourcePath.IsNullOrWhiteSpace())
            {
                if (!transformerBimlScript.TransformerBimlScriptResourceAssembly.IsNullOrWhiteSpace())
                {
                    // The script's own assembly is resolved again on every call; this runs once
                    // per script only because compiled results are cached.
                    var templateAssembly = PathResolver.GetAssembly(WorkflowUniqueName,
                        Assembly.GetExecutingAssembly(), transformerBimlScript.TransformerBimlScriptResourceAssembly,
                        RunnableContext.ValidationReporter, false);
                    return PathResolver.GetResourceText(WorkflowUniqueName,
                        templateAssembly, transformerBimlScript.TransformerBimlScriptResourcePath,
                        RunnableContext.ValidationReporter);
                }

                // A bare resource path can only be resolved when the settings themselves were
                // loaded from an assembly.
                if (_frameworkSettingsResourceAssembly == null)
                {
                    RunnableContext.ValidationReporter.Report(null, null, -1, -1, Severity.Error,
                        null,
                        "Template specified resource name with no assembly, but there is no " +
                            "default template assembly",
                        "Supply a template resource assembly or load template " +
                            "configuration from a resource assembly");

                    return null;
                }

                return PathResolver.GetResourceText(WorkflowUniqueName,
                    _frameworkSettingsResourceAssembly,
                    transformerBimlScript.TransformerBimlScriptResourcePath,
                    RunnableContext.ValidationReporter);
            }

            // Reached only when no resource path is given; a script with both paths never uses its
            // file path.
            if (!transformerBimlScript.TransformerBimlScriptFilePath.IsNullOrWhiteSpace())
            {
                return PathResolver.GetAmbiguousFilePathText(WorkflowUniqueName,
                    null, Assembly.GetExecutingAssembly(),
                    transformerBimlScript.TransformerBimlScriptFilePath,
                    RunnableContext.ValidationReporter);
            }

            return null;
        }

        /// <summary>
        /// Builds a template host on the first call for a script and compiles the script with it.
        /// Later calls return the cached result, so compiler settings and reporter changes after
        /// the first call are ignored for that script.
        /// </summary>
        private TemplatingResults GetTemplatingResults(TransformerBimlScript transformerBimlScript,
            IDictionary<string, object> compilerSettings,
            ValidationReporter validationReporter)
        {
            if (!_results.ContainsKey(transformerBimlScript))
            {
                // RootItemType comes from the private constructor; it is null if the language
                // assembly failed to load there.
                var templateHost = new LoweringTemplateHost
                {
                    CompilerSettings = compilerSettings,
                    RunnableContext = RunnableContext,
                    RootItemType = _rootItemType,
                    TargetItemType = _languageAssembly.GetType(transformerBimlScript.TargetTypeName),
                    RootItemPropertyName = _frameworkSettingsConfiguration.RootItemName,
                    TargetItemPropertyName = _frameworkSettingsConfiguration.TargetItemName,
                    ValidationReporter = validationReporter
                };

                // The framework and root-type assemblies are always referenced, so templates can
                // use the model types without listing them in settings.
                templateHost.AddStandardAssemblyReference(typeof(IFrameworkItem).Assembly.Location);
                templateHost.AddStandardAssemblyReference(_rootItemType.Assembly.Location);

                if (_standardAssemblyReferences != null)
                {
                    foreach (string standardAssemblyReference in _standardAssemblyReferences)
                    {
                        templateHost.AddStandardAssemblyReference(standardAssemblyReference);
                    }
                }

                if (_standardImports != null)
                {
                    foreach (string standardImport in _standardImports)
                    {
                        templateHost.AddStandardImport(standardImport);
                    }
                }

                    // Path and text are fetched separately, but both use the same precedence.
                    string templatePath = GetTemplatePath(transformerBimlScript);

                    string templateText = GetTemplateText(transformerBimlScript);

                // The result is cached even when compilation failed, so a broken script is never
                // recompiled within this phase instance.
                _results.Add(transformerBimlScript,
                    templateHost.ProcessTemplate(templateText, templatePath));
            }

            return _results[transformerBimlScript];
        }

        /// <summary>
        /// Parses settings text with a fresh set of unbound references. It resolves them against
        /// the settings document's own symbol table and reports any that remain.
        /// </summary>
        private FrameworkSettings ParseFrameworkSettings(string configurationText)
        {
            // To parse the FrameworkSettings configuration we need an unbound references instance.
            var unboundReferences = new UnboundReferences();

            // Parse the FrameworkSettings file.
            var frameworkSettings = (FrameworkSettings)AstParser.Parse(null,
                configurationText,
                FrameworkSettingsConfigurationNamespace,
                typeof(FrameworkSettings),
                unboundReferences, true, null, null);

            // Resolve potential references.
            unboundReferences.ResolveAll(frameworkSettings.SymbolTable);

            // Anything still unresolved after ResolveAll is reported here; the parsed settings are
            // returned either way.
            UnboundReferencesValidator.Validate(RunnableContext.ValidationReporter, unboundReferences);
            return frameworkSettings;
        }
    }
}
