/*
 * Stand-in for the commercial Actipro SyntaxEditor: a completion list item with text, an optional
 * image and description, and the texts inserted around the caret on commit.
 */
using System.Windows.Media;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    /// <summary>
    /// An item of a completion list.
    /// </summary>
    public class CompletionItem : ICompletionItem
    {
        /// <summary>
        /// Initializes an item that inserts its text.
        /// </summary>
        public CompletionItem(string text, ImageSource image) : this(text, image, null, null, null)
        {
        }

        /// <summary>
        /// Initializes an item that inserts the pre-text (or its text) before the caret and the
        /// post-text after it.
        /// </summary>
        public CompletionItem(string text, ImageSource image, string description, string autoCompletePreText, string autoCompletePostText)
        {
            Text = text;
            Image = image;
            Description = description;
            AutoCompletePreText = autoCompletePreText;
            AutoCompletePostText = autoCompletePostText;
        }

        /// <inheritdoc/>
        public string Text { get; }

        /// <summary>
        /// Gets the item's image.
        /// </summary>
        public ImageSource Image { get; }

        /// <summary>
        /// Gets the item's description.
        /// </summary>
        public string Description { get; }

        /// <inheritdoc/>
        public string AutoCompletePreText { get; }

        /// <inheritdoc/>
        public string AutoCompletePostText { get; }

        /// <summary>
        /// Returns the item's text, as shown in the list.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }
    }
}
