/*
 * Stand-in for the commercial Actipro SyntaxEditor: base class of completion item matchers.
 */
using System.Collections;
using System.Collections.Generic;
using ActiproSoftware.Text;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    /// <summary>
    /// Base class of completion item matchers.
    /// </summary>
    public abstract class CompletionItemMatcherBase : ICompletionItemMatcher
    {
        /// <inheritdoc/>
        public abstract string Key { get; }

        /// <inheritdoc/>
        public abstract CompletionSelection Match(ICompletionSession session, IEnumerable items, string text, bool uniqueFullMatchOnly);

        /// <inheritdoc/>
        public abstract IEnumerable<TextRange> GetHighlightedTextRanges(ICompletionSession session, ICompletionItem item, string text);
    }
}
