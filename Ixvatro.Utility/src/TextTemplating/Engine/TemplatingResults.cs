/*
 * Outcome of processing a template: what parsing found, the compiled template ready to run, and
 * the errors and warnings of parsing and compiling. The compiled template is null when there are
 * errors.
 */
using System.CodeDom.Compiler;
using Ixvatro.Utility.TextTemplating.Engine.Parsed;

namespace Ixvatro.Utility.TextTemplating.Engine
{
    /// <summary>
    /// Parsed and compiled template with its diagnostics.
    /// </summary>
    public class TemplatingResults
    {
        /// <summary>
        /// Creates an empty result with no errors.
        /// </summary>
        public TemplatingResults()
        {
            Errors = new CompilerErrorCollection();
        }

        /// <summary>
        /// The directives of the template, or null when it could not be parsed.
        /// </summary>
        public ParsedTemplate ParsedTemplate { get; set; }

        /// <summary>
        /// The template ready to run, or null.
        /// </summary>
        public CompiledTemplate CompiledTemplate { get; set; }

        /// <summary>
        /// Errors and warnings of parsing and compiling.
        /// </summary>
        public CompilerErrorCollection Errors { get; private set; }
    }
}
