/*
 * Stand-in for the commercial Actipro text API: a zero-based line and character position in a
 * document.
 */
namespace ActiproSoftware.Text
{
    /// <summary>
    /// A zero-based line and character position.
    /// </summary>
    public struct TextPosition
    {
        /// <summary>
        /// Initializes a new instance of the TextPosition structure.
        /// </summary>
        public TextPosition(int line, int character)
        {
            Line = line;
            Character = character;
        }

        /// <summary>
        /// Gets the zero-based line index.
        /// </summary>
        public int Line { get; }

        /// <summary>
        /// Gets the zero-based character index within the line.
        /// </summary>
        public int Character { get; }
    }
}
