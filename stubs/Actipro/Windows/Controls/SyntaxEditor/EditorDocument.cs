/*
 * Stand-in for the commercial Actipro SyntaxEditor: the document of an editor, holding its syntax
 * language and the latest parse data. The stand-in has no parser, so ParseData stays as set.
 */
using ActiproSoftware.Text;
using ActiproSoftware.Text.Parsing;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor
{
    /// <summary>
    /// A document edited in a SyntaxEditor.
    /// </summary>
    public class EditorDocument
    {
        /// <summary>
        /// Gets or sets the syntax language.
        /// </summary>
        public ISyntaxLanguage Language { get; set; }

        /// <summary>
        /// Gets or sets the parse data of the document.
        /// </summary>
        public IParseData ParseData { get; set; }
    }
}
