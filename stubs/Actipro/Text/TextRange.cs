/*
 * Stand-in for the commercial Actipro text API: a range of offsets in a document, from its start
 * offset up to (not including) its end offset.
 */
namespace ActiproSoftware.Text
{
    /// <summary>
    /// A range of text offsets.
    /// </summary>
    public struct TextRange
    {
        /// <summary>
        /// Initializes a zero-length range at the given offset.
        /// </summary>
        public TextRange(int offset) : this(offset, offset)
        {
        }

        /// <summary>
        /// Initializes a range from a start offset to an end offset.
        /// </summary>
        public TextRange(int startOffset, int endOffset)
        {
            StartOffset = startOffset;
            EndOffset = endOffset;
        }

        /// <summary>
        /// Gets the start offset.
        /// </summary>
        public int StartOffset { get; }

        /// <summary>
        /// Gets the end offset.
        /// </summary>
        public int EndOffset { get; }
    }
}
