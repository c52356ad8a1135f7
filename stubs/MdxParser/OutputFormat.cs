/*
 * Stand-in for the MDXParser library's choice of formatter output (the library is not served by
 * any registry): plain text, or RTF with keywords, function names and comments in colour.
 */
namespace MDXParser
{
    /// <summary>
    /// The form of the text that MDXParser.FormatMDX returns.
    /// </summary>
    public enum OutputFormat
    {
        /// <summary>
        /// Plain text.
        /// </summary>
        Text,

        /// <summary>
        /// A Rich Text Format document.
        /// </summary>
        Rtf
    }
}
