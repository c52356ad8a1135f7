/*
 * Stand-in for the MDXParser library's formatter options (the library is not served by any
 * registry): indentation, line width, where commas go at a line break, whether function names are
 * coloured, and the output format.
 */
namespace MDXParser
{
    /// <summary>
    /// Options for MDXParser.FormatMDX.
    /// </summary>
    public class FormatOptions
    {
        /// <summary>
        /// Creates options for plain text with an indent of 4 and lines of 80 characters.
        /// </summary>
        public FormatOptions()
        {
            Indent = 4;
            LineWidth = 80;
            Output = OutputFormat.Text;
        }

        /// <summary>
        /// Gets or sets the number of spaces for each level of indentation.
        /// </summary>
        public int Indent { get; set; }

        /// <summary>
        /// Gets or sets the width up to which a bracketed group is kept on one line; a wider group
        /// is broken at its commas, one item a line.
        /// </summary>
        public int LineWidth { get; set; }

        /// <summary>
        /// Gets or sets whether a comma ends the line before a break (true) or starts the next
        /// line (false).
        /// </summary>
        public bool CommaBeforeNewLine { get; set; }

        /// <summary>
        /// Gets or sets whether function names are coloured in RTF output.
        /// </summary>
        public bool ColorFunctionNames { get; set; }

        /// <summary>
        /// Gets or sets the output format.
        /// </summary>
        public OutputFormat Output { get; set; }
    }
}
