/*
 * A compiled template bound to the host that compiled it. Each run makes a new instance of the
 * template class, gives it the host, and transforms; the instance reads the host's current root
 * item, target item and provided properties, so the host's items can be changed between runs.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Reflection;
using Ixvatro.Utility.TextTemplating.Hosts;
using Microsoft.VisualStudio.TextTemplating;

namespace Ixvatro.Utility.TextTemplating.Engine
{
    /// <summary>
    /// A template that can be run to give its text.
    /// </summary>
    public class CompiledTemplate
    {
        private readonly Type _templateType;

        /// <summary>
        /// Binds the compiled template class to its host and settings.
        /// </summary>
        public CompiledTemplate(DefaultTemplateHost host, Type templateType, TemplateSettings settings)
        {
            Host = host;
            Settings = settings;
            _templateType = templateType;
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
        /// Runs the template and returns its text. Exceptions of the template code reach the
        /// caller; errors the template reports itself are thrown as one exception.
        /// </summary>
        public string Run()
        {
            var template = (TextTransformation)Activator.CreateInstance(_templateType);
            _templateType.GetProperty("Host").SetValue(template, Host, null);
            template.Initialize();
            string text = template.TransformText();

            var errors = (CompilerErrorCollection)typeof(TextTransformation).GetProperty("Errors", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(template, null);
            CompilerError error = errors.Cast<CompilerError>().FirstOrDefault(e => !e.IsWarning);
            if (error != null)
            {
                throw new InvalidOperationException(error.ErrorText);
            }

            return text;
        }
    }
}
