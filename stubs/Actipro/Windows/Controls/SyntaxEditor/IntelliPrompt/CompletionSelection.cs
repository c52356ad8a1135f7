/*
 * Stand-in for the commercial Actipro SyntaxEditor: the item that typed text selects in a
 * completion list, and how sure the selection is.
 */
namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    /// <summary>
    /// A selected completion item.
    /// </summary>
    public class CompletionSelection
    {
        /// <summary>
        /// Initializes a new instance of the CompletionSelection class.
        /// </summary>
        public CompletionSelection(ICompletionItem item, CompletionSelectionState state)
        {
            Item = item;
            State = state;
        }

        /// <summary>
        /// Gets the selected item.
        /// </summary>
        public ICompletionItem Item { get; }

        /// <summary>
        /// Gets the state of the selection.
        /// </summary>
        public CompletionSelectionState State { get; }
    }
}
