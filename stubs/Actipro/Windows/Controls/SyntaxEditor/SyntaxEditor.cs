/*
 * Stand-in for the commercial Actipro SyntaxEditor: a plain multi-line text box with a caret, one
 * view and a document that carries the language and parse data. No syntax highlighting.
 */
using System.Windows;
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor
{
    /// <summary>
    /// A code editor control.
    /// </summary>
    public class SyntaxEditor : TextBox
    {
        /// <summary>
        /// Initializes a new instance of the SyntaxEditor class.
        /// </summary>
        public SyntaxEditor()
        {
            AcceptsReturn = true;
            AcceptsTab = true;
            TextWrapping = TextWrapping.NoWrap;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            Caret = new Caret(this);
            ActiveView = new EditorView(this);
            Document = new EditorDocument();
        }

        /// <summary>
        /// Gets the view that has the focus.
        /// </summary>
        public IEditorView ActiveView { get; }

        /// <summary>
        /// Gets the caret.
        /// </summary>
        public Caret Caret { get; }

        /// <summary>
        /// Gets or sets the document being edited.
        /// </summary>
        public EditorDocument Document { get; set; }
    }
}
