/*
 * Stand-in for the add-in runtime's ribbon edit box: it holds its text and raises TextChanged when
 * PerformTextChanged plays the user entering text.
 */
namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// A text box on a ribbon.
    /// </summary>
    public class RibbonEditBox : RibbonControl
    {
        /// <summary>
        /// The text in the box.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Raised when the user has entered new text.
        /// </summary>
        public event RibbonControlEventHandler TextChanged;

        /// <summary>
        /// Enters text as the user would: an enabled box takes the text and raises TextChanged.
        /// </summary>
        public void PerformTextChanged(string text)
        {
            if (Enabled)
            {
                Text = text;
                Raise(TextChanged);
            }
        }
    }
}
