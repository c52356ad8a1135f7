/*
 * Stand-in for the commercial Actipro SyntaxEditor: the selection of a view, as text offsets.
 */
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor
{
    /// <summary>
    /// The selection of an editor view.
    /// </summary>
    public class EditorViewSelection
    {
        private readonly TextBox _textBox;

        internal EditorViewSelection(TextBox textBox)
        {
            _textBox = textBox;
        }

        /// <summary>
        /// Gets the offset where the selection ends.
        /// </summary>
        public int EndOffset
        {
            get { return _textBox.SelectionStart + _textBox.SelectionLength; }
        }
    }
}
