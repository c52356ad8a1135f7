/*
 * Stand-in for the commercial Actipro text API: a syntax language that a document is edited in.
 */
namespace ActiproSoftware.Text
{
    /// <summary>
    /// A syntax language, known by its key.
    /// </summary>
    public interface ISyntaxLanguage
    {
        /// <summary>
        /// Gets the language's key.
        /// </summary>
        string Key { get; }
    }
}
