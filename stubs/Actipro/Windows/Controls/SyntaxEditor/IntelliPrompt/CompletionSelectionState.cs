/*
 * Stand-in for the commercial Actipro SyntaxEditor: how a completion item was selected.
 */
namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    /// <summary>
    /// The state of a completion selection.
    /// </summary>
    public enum CompletionSelectionState
    {
        /// <summary>The typed text only partly matches the item.</summary>
        Partial,

        /// <summary>The item is the one item the text selects.</summary>
        UniqueSelection,
    }
}
