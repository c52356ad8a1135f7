/*
 * Stand-in for the commercial Actipro SyntaxEditor: the editor's routed commands.
 */
using System.Windows.Input;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor
{
    /// <summary>
    /// Routed commands of the SyntaxEditor.
    /// </summary>
    public static class EditorCommands
    {
        /// <summary>
        /// Asks for an IntelliPrompt completion list.
        /// </summary>
        public static readonly RoutedUICommand RequestIntelliPromptCompletionSession =
            new RoutedUICommand("Complete Word", "RequestIntelliPromptCompletionSession", typeof(EditorCommands));
    }
}
