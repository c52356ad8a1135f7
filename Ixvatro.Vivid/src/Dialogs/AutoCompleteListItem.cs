/*
 * A text item for an auto-complete list, holding the text to show and an optional text before it.
 * ToString returns Text, so controls that display items as strings show only Text.
 */
namespace Ixvatro.Vivid.Dialogs
{
    internal class AutoCompleteListItem
    {
        #region Constructors

        /// <summary>
        /// Chains to the one-string constructor, leaving Text empty and PreText null.
        /// </summary>
        public AutoCompleteListItem()
            : this(string.Empty)
        {
        }

        public AutoCompleteListItem(string text, string preText)
        {
            Text = text;
            PreText = preText;
        }

        public AutoCompleteListItem(string text)
            : this(text, null)
        {
        }

        #endregion

        #region Object Methods

        public override string ToString()
        {
            return Text;
        }

        #endregion

        #region Object Properties

        public string PreText { get; set; }
        public string Text { get; set; }

        #endregion
    }
}
