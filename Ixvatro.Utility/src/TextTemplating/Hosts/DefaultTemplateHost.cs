/*
 * Host of the text templating engine (the served Mono.TextTemplating engine does the parsing,
 * compiling and running). Besides the engine's standard references and imports, a template gets
 * two typed properties for the root and target items of the model (named by
 * RootItemPropertyName and TargetItemPropertyName), and one property for each
 * <#@ property name="..." type="..." #> directive, whose value the caller puts in
 * ProvidedProperties. These properties read the host when the template runs. The template
 * directive may also give tier, mergemode and addtoheadofcollections (see TemplateSettings);
 * dependency directives only name files the template depends on and take no part in compiling.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Ixvatro.Utility.TextTemplating.Engine;
using Mono.TextTemplating;
using CompiledTemplate = Ixvatro.Utility.TextTemplating.Engine.CompiledTemplate;
using Directive = Ixvatro.Utility.TextTemplating.Engine.Parsed.Directive;
using MonoDirective = Mono.TextTemplating.Directive;
using MonoParsedTemplate = Mono.TextTemplating.ParsedTemplate;
using ParsedTemplate = Ixvatro.Utility.TextTemplating.Engine.Parsed.ParsedTemplate;
using ParserException = Ixvatro.Utility.TextTemplating.Engine.Tokens.ParserException;
using TemplateSettings = Ixvatro.Utility.TextTemplating.Engine.TemplateSettings;

namespace Ixvatro.Utility.TextTemplating.Hosts
{
    /// <summary>
    /// Template host giving templates the model's root and target items and provided properties.
    /// </summary>
    public class DefaultTemplateHost : TemplateGenerator
    {
        private const string PropertyDirectiveName = "property";
        private const string DependencyDirectiveName = "dependency";
        private const string TemplateDirectiveName = "template";

        /// <summary>
        /// Creates a host with no items, no provided properties and default settings.
        /// </summary>
        public DefaultTemplateHost()
        {
            ProvidedProperties = new Dictionary<string, object>();
            TemplateSettings = new TemplateSettings();
            AddStandardAssemblyReference(typeof(DefaultTemplateHost).Assembly.Location);
        }

        /// <summary>
        /// Type of the root item property of templates; object when null.
        /// </summary>
        public Type RootItemType { get; set; }

        /// <summary>
        /// Type of the target item property of templates; object when null.
        /// </summary>
        public Type TargetItemType { get; set; }

        /// <summary>
        /// Name of the root item property of templates; no property when empty.
        /// </summary>
        public string RootItemPropertyName { get; set; }

        /// <summary>
        /// Name of the target item property of templates; no property when empty.
        /// </summary>
        public string TargetItemPropertyName { get; set; }

        /// <summary>
        /// The root item that runs of the template see.
        /// </summary>
        public object RootItem { get; set; }

        /// <summary>
        /// The target item that runs of the template see.
        /// </summary>
        public object TargetItem { get; set; }

        /// <summary>
        /// Values of the template's property directives by name.
        /// </summary>
        public IDictionary<string, object> ProvidedProperties { get; private set; }

        /// <summary>
        /// Settings read from the template directive of the last processed template.
        /// </summary>
        public TemplateSettings TemplateSettings { get; private set; }

        /// <summary>
        /// Adds an assembly, by path or name, that every template compiles against.
        /// </summary>
        public void AddStandardAssemblyReference(string assemblyReference)
        {
            if (!string.IsNullOrEmpty(assemblyReference) && !Refs.Contains(assemblyReference))
            {
                Refs.Add(assemblyReference);
            }
        }

        /// <summary>
        /// Adds a namespace that every template imports.
        /// </summary>
        public void AddStandardImport(string import)
        {
            if (!string.IsNullOrEmpty(import) && !Imports.Contains(import))
            {
                Imports.Add(import);
            }
        }

        /// <summary>
        /// Reads the directives of a template without following its includes.
        /// </summary>
        /// <exception cref="ParserException">The template's syntax is wrong</exception>
        public ParsedTemplate ParseTemplate(string content)
        {
            var parsedTemplate = new MonoParsedTemplate(TemplateFile ?? string.Empty);
            parsedTemplate.ParseWithoutIncludes(new Tokeniser(TemplateFile ?? string.Empty, content));
            ThrowOnParseErrors(parsedTemplate);
            return ToParsedTemplate(parsedTemplate);
        }

        /// <summary>
        /// Parses (following includes) and compiles a template read from templatePath. The
        /// result holds the directives, the compiled template when there were no errors, and all
        /// diagnostics.
        /// </summary>
        /// <exception cref="ParserException">The template's syntax is wrong</exception>
        public new TemplatingResults ProcessTemplate(string content, string templatePath)
        {
            var results = new TemplatingResults();
            MonoParsedTemplate parsedTemplate = base.ParseTemplate(templatePath ?? string.Empty, content);
            ThrowOnParseErrors(parsedTemplate);
            results.ParsedTemplate = ToParsedTemplate(parsedTemplate);

            TemplateSettings = new TemplateSettings();
            var generatedProperties = new StringBuilder();
            AddItemProperty(generatedProperties, RootItemPropertyName, RootItemType, "RootItem");
            AddItemProperty(generatedProperties, TargetItemPropertyName, TargetItemType, "TargetItem");

            // The directives this host handles itself are taken out before the engine reads the
            // rest, which would refuse them.
            foreach (MonoDirective directive in parsedTemplate.Directives.ToList())
            {
                if (string.Equals(directive.Name, TemplateDirectiveName, StringComparison.OrdinalIgnoreCase))
                {
                    TemplateSettings.Read(new Dictionary<string, string>
                    {
                        { TemplateSettings.TierAttribute, directive.Extract(TemplateSettings.TierAttribute) },
                        { TemplateSettings.MergeModeAttribute, directive.Extract(TemplateSettings.MergeModeAttribute) },
                        { TemplateSettings.AddToHeadOfCollectionsAttribute, directive.Extract(TemplateSettings.AddToHeadOfCollectionsAttribute) }
                    }.Where(pair => pair.Value != null).ToDictionary(pair => pair.Key, pair => pair.Value));
                }
                else if (string.Equals(directive.Name, PropertyDirectiveName, StringComparison.OrdinalIgnoreCase))
                {
                    string name = directive.Extract("name");
                    string type = directive.Extract("type") ?? "object";
                    generatedProperties.AppendFormat(CultureInfo.InvariantCulture,
                        "public {0} {1} {{ get {{ return ({0})((global::{2})this.Host).ProvidedProperties[\"{1}\"]; }} }}\n",
                        type, name, typeof(DefaultTemplateHost).FullName);
                    parsedTemplate.RawSegments.Remove(directive);
                }
                else if (string.Equals(directive.Name, DependencyDirectiveName, StringComparison.OrdinalIgnoreCase))
                {
                    parsedTemplate.RawSegments.Remove(directive);
                }
            }

            parsedTemplate.RawSegments.Add(new TemplateSegment(SegmentType.Helper, generatedProperties.ToString(), new Location(templatePath ?? string.Empty, 1, 1)));

            Mono.TextTemplating.TemplateSettings engineSettings = TemplatingEngine.GetSettings(this, parsedTemplate);
            engineSettings.HostSpecific = true;
            CompilerResults compilerResults = null;
            if (!parsedTemplate.Errors.HasErrors)
            {
                compilerResults = Compile(parsedTemplate, content, engineSettings);
            }

            results.Errors.AddRange(parsedTemplate.Errors);
            if (compilerResults != null)
            {
                results.Errors.AddRange(compilerResults.Errors);
                if (!results.Errors.HasErrors)
                {
                    results.CompiledTemplate = new CompiledTemplate(this, compilerResults.CompiledAssembly.GetType(engineSettings.GetFullName()), TemplateSettings);
                }
            }

            return results;
        }

        /// <summary>
        /// The stack trace of an exception thrown by template code, reduced to the frames that
        /// point into template files, as "file(line,column): method" lines; the whole trace when
        /// no frame does. Reflection wrappers are looked through to the template's exception.
        /// </summary>
        public static string GetTemplateAdjustedStackTrace(Exception exception)
        {
            while (exception is TargetInvocationException && exception.InnerException != null)
            {
                exception = exception.InnerException;
            }

            var text = new StringBuilder();
            foreach (StackFrame frame in new StackTrace(exception, true).GetFrames() ?? new StackFrame[0])
            {
                string fileName = frame.GetFileName();
                if (string.IsNullOrEmpty(fileName))
                {
                    continue;
                }

                MethodBase method = frame.GetMethod();
                text.AppendFormat(CultureInfo.InvariantCulture, "{0}({1},{2}): {3}", fileName, frame.GetFileLineNumber(), frame.GetFileColumnNumber(),
                    method == null ? string.Empty : method.Name).AppendLine();
            }

            return text.Length > 0 ? text.ToString() : exception.StackTrace;
        }

        /// <summary>
        /// Turns the parsed template into code with the engine and compiles it in memory with the
        /// platform's C# compiler, against the template's assemblies, the engine's own and the
        /// basic framework assemblies.
        /// </summary>
        private CompilerResults Compile(MonoParsedTemplate parsedTemplate, string content, Mono.TextTemplating.TemplateSettings engineSettings)
        {
            System.CodeDom.CodeCompileUnit compileUnit = TemplatingEngine.GenerateCompileUnit(this, content, parsedTemplate, engineSettings);
            var parameters = new CompilerParameters { GenerateInMemory = true, GenerateExecutable = false, IncludeDebugInformation = engineSettings.Debug };
            var references = new[] { "System.dll", "System.Core.dll", typeof(Microsoft.VisualStudio.TextTemplating.TextTransformation).Assembly.Location }
                .Concat(Refs.Concat(engineSettings.Assemblies).Select(ResolveAssemblyReference));
            foreach (string reference in references.Where(r => !string.IsNullOrEmpty(r)).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                parameters.ReferencedAssemblies.Add(reference);
            }

            using (var provider = new Microsoft.CSharp.CSharpCodeProvider())
            {
                return provider.CompileAssemblyFromDom(parameters, compileUnit);
            }
        }

        /// <summary>
        /// Adds the source of a typed property that reads one of the host's items.
        /// </summary>
        private static void AddItemProperty(StringBuilder source, string propertyName, Type itemType, string hostPropertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            string typeName = itemType == null || itemType.IsGenericType || itemType.FullName == null ? "object" : "global::" + itemType.FullName.Replace('+', '.');
            source.AppendFormat(CultureInfo.InvariantCulture, "public {0} {1} {{ get {{ return ({0})((global::{2})this.Host).{3}; }} }}\n",
                typeName, propertyName, typeof(DefaultTemplateHost).FullName, hostPropertyName);
        }

        /// <summary>
        /// Throws the first error of a parse as a ParserException.
        /// </summary>
        private static void ThrowOnParseErrors(MonoParsedTemplate parsedTemplate)
        {
            CompilerError error = parsedTemplate.Errors.Cast<CompilerError>().FirstOrDefault(e => !e.IsWarning);
            if (error != null)
            {
                throw new ParserException(error.ErrorText, new Location(error.FileName, error.Line, error.Column));
            }
        }

        /// <summary>
        /// Copies the engine's directives into the parsed template handed to callers.
        /// </summary>
        private static ParsedTemplate ToParsedTemplate(MonoParsedTemplate parsedTemplate)
        {
            return new ParsedTemplate(parsedTemplate.Directives.Select(d => new Directive(d.Name, d.Attributes)));
        }
    }
}
