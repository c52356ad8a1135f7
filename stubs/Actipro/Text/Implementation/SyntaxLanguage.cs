/*
 * Stand-in for the commercial Actipro text API: a syntax language read from a language definition.
 */
namespace ActiproSoftware.Text.Implementation
{
    /// <summary>
    /// A syntax language with a key.
    /// </summary>
    public class SyntaxLanguage : ISyntaxLanguage
    {
        /// <summary>
        /// Initializes a new instance of the SyntaxLanguage class.
        /// </summary>
        public SyntaxLanguage(string key)
        {
            Key = key;
        }

        /// <inheritdoc/>
        public string Key { get; }
    }
}
