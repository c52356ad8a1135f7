/*
 * Stand-in for the commercial Actipro SyntaxEditor: a view onto an editor's document.
 */
namespace ActiproSoftware.Windows.Controls.SyntaxEditor
{
    /// <summary>
    /// A view of a SyntaxEditor.
    /// </summary>
    public interface IEditorView
    {
        /// <summary>
        /// Gets the editor that owns the view.
        /// </summary>
        SyntaxEditor SyntaxEditor { get; }

        /// <summary>
        /// Gets the view's selection.
        /// </summary>
        EditorViewSelection Selection { get; }
    }
}
