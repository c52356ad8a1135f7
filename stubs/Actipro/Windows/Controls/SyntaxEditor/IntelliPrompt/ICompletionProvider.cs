/*
 * Stand-in for the commercial Actipro SyntaxEditor: supplies completion sessions to an editor view.
 */
using System.Collections.Generic;
using ActiproSoftware.Text.Utility;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    /// <summary>
    /// Provides completion sessions.
    /// </summary>
    public interface ICompletionProvider
    {
        /// <summary>
        /// Gets the provider's key.
        /// </summary>
        string Key { get; }

        /// <summary>
        /// Gets the provider's placement among other providers, or null.
        /// </summary>
        IEnumerable<Ordering> Orderings { get; }

        /// <summary>
        /// Opens a completion session in the view; returns whether one was opened.
        /// </summary>
        bool RequestSession(IEditorView view, bool canCommitWithoutPopup);
    }
}
