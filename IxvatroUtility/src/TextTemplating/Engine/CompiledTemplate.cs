/*
 * A compiled template bound to the host that compiled it. Each run makes a new instance of the
 * template, which reads the host's current root item, target item and provided properties, so the
 * host's items can be changed between runs.
 */
using Ixvatro.Utility.TextTemplating.Hosts;

namespace Ixvatro.Utility.TextTemplating.Engine
{
    /// <summary>
    /// A template that can be run to give its text.
    /// </summary>
    public class CompiledTemplate
    {
        private readonly Mono.TextTemplating.CompiledTemplate _compiledTemplate;

        /// <summary>
        /// Wraps the engine's compiled template.
        /// </summary>
        public CompiledTemplate(DefaultTemplateHost host, Mono.TextTemplating.CompiledTemplate compiledTemplate, TemplateSettings settings)
        {
            Host = host;
            Settings = settings;
            _compiledTemplate = compiledTemplate;
        }

        /// <summary>
        /// The host that compiled the template and that its runs read.
        /// </summary>
        public DefaultTemplateHost Host { get; private set; }

        /// <summary>
        /// The settings the template gave in its template directive.
        /// </summary>
        public TemplateSettings Settings { get; private set; }

        /// <summary>
        /// Runs the template and returns its text; exceptions of the template code reach the
        /// caller.
        /// </summary>
        public string Run()
        {
            return _compiledTemplate.Process();
        }
    }
}
