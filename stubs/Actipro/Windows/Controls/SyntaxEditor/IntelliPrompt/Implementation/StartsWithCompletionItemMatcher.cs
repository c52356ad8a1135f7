/*
 * Stand-in for the commercial Actipro SyntaxEditor: the default matcher, selecting the first item
 * whose text starts with the typed text (case as the session's match options say). It is unique
 * when the text is the item's whole text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ActiproSoftware.Text;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    /// <summary>
    /// Matches items whose text starts with the typed text.
    /// </summary>
    internal class StartsWithCompletionItemMatcher : CompletionItemMatcherBase
    {
        /// <inheritdoc/>
        public override string Key
        {
            get { return "StartsWith"; }
        }

        /// <inheritdoc/>
        public override CompletionSelection Match(ICompletionSession session, IEnumerable items, string text, bool uniqueFullMatchOnly)
        {
            StringComparison comparison = GetComparison(session);
            foreach (object entry in items)
            {
                var item = entry as ICompletionItem;
                if (item != null && item.Text.StartsWith(text, comparison))
                {
                    bool full = string.Equals(item.Text, text, comparison);
                    if (!uniqueFullMatchOnly || full)
                    {
                        return new CompletionSelection(item, full ? CompletionSelectionState.UniqueSelection : CompletionSelectionState.Partial);
                    }
                }
            }
            return null;
        }

        /// <inheritdoc/>
        public override IEnumerable<TextRange> GetHighlightedTextRanges(ICompletionSession session, ICompletionItem item, string text)
        {
            return item.Text.StartsWith(text, GetComparison(session)) ? new[] { new TextRange(0, text.Length) } : null;
        }

        private static StringComparison GetComparison(ICompletionSession session)
        {
            return (session.MatchOptions & CompletionMatchOptions.IsCaseInsensitive) != 0 ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture;
        }
    }
}
