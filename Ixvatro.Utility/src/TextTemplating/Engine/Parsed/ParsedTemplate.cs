/*
 * What parsing a template tells about it before it is compiled: its directives, in the order they
 * appear.
 */
using System.Collections.Generic;

namespace Ixvatro.Utility.TextTemplating.Engine.Parsed
{
    /// <summary>
    /// The directives of a parsed template.
    /// </summary>
    public class ParsedTemplate
    {
        /// <summary>
        /// Creates the result from the template's directives.
        /// </summary>
        public ParsedTemplate(IEnumerable<Directive> directives)
        {
            Directives = new List<Directive>(directives);
        }

        /// <summary>
        /// The directives in the order of the template.
        /// </summary>
        public IList<Directive> Directives { get; private set; }
    }
}
