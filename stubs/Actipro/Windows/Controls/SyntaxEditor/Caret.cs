/*
 * Stand-in for the commercial Actipro SyntaxEditor: the caret of an editor, read as an offset or
 * as a zero-based line and character position.
 */
using System.Windows.Controls;
using ActiproSoftware.Text;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor
{
    /// <summary>
    /// The caret of a SyntaxEditor.
    /// </summary>
    public class Caret
    {
        private readonly TextBox _textBox;

        internal Caret(TextBox textBox)
        {
            _textBox = textBox;
        }

        /// <summary>
        /// Gets or sets the caret's offset in the text.
        /// </summary>
        public int Offset
        {
            get { return _textBox.CaretIndex; }
            set { _textBox.CaretIndex = value; }
        }

        /// <summary>
        /// Gets the caret's line and character position.
        /// </summary>
        public TextPosition Position
        {
            get
            {
                string text = _textBox.Text ?? string.Empty;
                int offset = System.Math.Min(Offset, text.Length);
                int lineStart = offset == 0 ? 0 : text.LastIndexOf('\n', offset - 1) + 1;
                int line = 0;
                for (int i = 0; i < lineStart; i++)
                {
                    if (text[i] == '\n') line++;
                }
                return new TextPosition(line, offset - lineStart);
            }
        }
    }
}
