/*
 * Stand-in for the commercial Actipro SyntaxEditor: a completion list shown in an editor view.
 */
using System.Collections.Generic;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    /// <summary>
    /// A completion session.
    /// </summary>
    public interface ICompletionSession
    {
        /// <summary>
        /// Gets the items of the list.
        /// </summary>
        IList<ICompletionItem> Items { get; }

        /// <summary>
        /// Gets or sets how typed text is matched against the items.
        /// </summary>
        CompletionMatchOptions MatchOptions { get; set; }

        /// <summary>
        /// Inserts the selected item and closes the session.
        /// </summary>
        void Commit();
    }
}
