/*
 * Picks and highlights query-editor autocompletion items by finding the typed text anywhere in an
 * item's text, ignoring case under the current culture. Match trims one leading character in some
 * cases, then returns the first item containing the text as a unique selection.
 * GetHighlightedTextRanges runs the same search on the text it is given to mark the matched span.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ActiproSoftware.Text;
using ActiproSoftware.Windows.Controls;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using System.Text.RegularExpressions;

namespace Ixvatro.Vivid.Utility
{
    public class MdxCustomCompletionItemMatcher : CompletionItemMatcherBase
    {
        public override CompletionSelection Match(ICompletionSession session, IEnumerable items, string text, bool uniqueFullMatchOnly)
        {
            //strip out exceptions
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex("^[^\\w\\s].+");
            // If the text starts with a character that is neither a word character nor whitespace,
            // followed by at least one more character, the first character is dropped, so "[Sal"
            // is matched as "Sal".
            System.Text.RegularExpressions.Match m = re.Match(text);
            if (m.Length > 0)
                text = text.Remove(0, 1); //remove first character

            foreach (object entry in items)
            {
                ICompletionItem item = entry as ICompletionItem;
                if (item != null)
                {
                    // Items are tried in the order given and the first containing hit wins; an
                    // empty text matches the first item, since IndexOf returns 0 for it.
                    if (item.Text.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    {
                        return new CompletionSelection(item, CompletionSelectionState.UniqueSelection);
                    }
                }
            }

            // Null means no item contains the text.
            return null;
        }

        public override IEnumerable<TextRange> GetHighlightedTextRanges(ICompletionSession session, ICompletionItem item, string text)
        {
            if (item == null )
            {
                return null;
            }

            int index = item.Text.IndexOf(text, StringComparison.CurrentCultureIgnoreCase);
            if (index < 0)
            {
                return null;
            }

            // The range runs from the match start to just past its end: "Sal" in
            // "[Measures].[Sales]" gives 12 to 15.
            return new List<TextRange>() { new TextRange(index, text.Length + index) };
        }

        public override string Key
        {
            get
            {
                return "MDX";
            }
        }
    }
}
