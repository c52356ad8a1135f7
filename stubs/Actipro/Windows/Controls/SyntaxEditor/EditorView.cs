/*
 * Stand-in for the commercial Actipro SyntaxEditor: the one view of an editor.
 */
namespace ActiproSoftware.Windows.Controls.SyntaxEditor
{
    /// <summary>
    /// The view of a SyntaxEditor.
    /// </summary>
    public class EditorView : IEditorView
    {
        internal EditorView(SyntaxEditor syntaxEditor)
        {
            SyntaxEditor = syntaxEditor;
            Selection = new EditorViewSelection(syntaxEditor);
        }

        /// <inheritdoc/>
        public SyntaxEditor SyntaxEditor { get; }

        /// <inheritdoc/>
        public EditorViewSelection Selection { get; }
    }
}
