/*
 * Stand-in for the commercial Actipro text API: reads a language definition (an XML document whose
 * root element carries the language's Key attribute) into a syntax language. Lexing and
 * highlighting rules are not read.
 */
using System.IO;
using System.Xml.Linq;

namespace ActiproSoftware.Text.Implementation
{
    /// <summary>
    /// Loads syntax languages from language definition streams.
    /// </summary>
    public class SyntaxLanguageDefinitionSerializer
    {
        /// <summary>
        /// Reads a language definition from a stream.
        /// </summary>
        public ISyntaxLanguage LoadFromStream(Stream stream)
        {
            XElement root = XDocument.Load(stream).Root;
            return new SyntaxLanguage((string)root.Attribute("Key") ?? root.Name.LocalName);
        }
    }
}
