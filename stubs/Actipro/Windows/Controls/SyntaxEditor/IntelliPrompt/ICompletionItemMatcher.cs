/*
 * Stand-in for the commercial Actipro SyntaxEditor: picks the completion item that typed text
 * selects.
 */
using System.Collections;
using System.Collections.Generic;
using ActiproSoftware.Text;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    /// <summary>
    /// Matches typed text against completion items.
    /// </summary>
    public interface ICompletionItemMatcher
    {
        /// <summary>
        /// Gets the matcher's key.
        /// </summary>
        string Key { get; }

        /// <summary>
        /// Returns the item selected by the text, or null when this matcher finds none.
        /// </summary>
        CompletionSelection Match(ICompletionSession session, IEnumerable items, string text, bool uniqueFullMatchOnly);

        /// <summary>
        /// Returns the ranges of the item's text that the typed text matches.
        /// </summary>
        IEnumerable<TextRange> GetHighlightedTextRanges(ICompletionSession session, ICompletionItem item, string text);
    }
}
