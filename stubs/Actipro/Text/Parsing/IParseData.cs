/*
 * Stand-in for the commercial Actipro text API: the result of parsing a document, handed on to
 * completion providers.
 */
namespace ActiproSoftware.Text.Parsing
{
    /// <summary>
    /// Parse data produced for a document.
    /// </summary>
    public interface IParseData
    {
    }
}
