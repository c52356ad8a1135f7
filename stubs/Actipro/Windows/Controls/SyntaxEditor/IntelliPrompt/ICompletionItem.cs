/*
 * Stand-in for the commercial Actipro SyntaxEditor: one entry of a completion list.
 */
namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    /// <summary>
    /// An item of a completion list.
    /// </summary>
    public interface ICompletionItem
    {
        /// <summary>
        /// Gets the text shown in the list and matched against what is typed.
        /// </summary>
        string Text { get; }

        /// <summary>
        /// Gets the text inserted before the caret on commit, or null for Text.
        /// </summary>
        string AutoCompletePreText { get; }

        /// <summary>
        /// Gets the text inserted after the caret on commit, or null for none.
        /// </summary>
        string AutoCompletePostText { get; }
    }
}
